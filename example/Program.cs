using System;
using GalroVan;

class Program
{
    static void Main()
    {
        using (var grid = new cppGridFitter(480, 640, 256, 2, 2))
        {
            grid.image = new byte[480 * 640];
            Console.WriteLine("grid fitter: 480 x 640 image of " + grid.image.Length + " bytes");
        }

        new RPSFitter().Dispose();
        new calGridFitter().Dispose();
        new arcPath().Dispose();
        Console.WriteLine("holders: RPSFitter, calGridFitter and arcPath disposed");
    }
}
