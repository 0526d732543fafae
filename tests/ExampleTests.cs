/*
 * Runs the example program under mono with a 64x64 maximum and four rect sizes, and checks its
 * exit code and output lines. The refusal of 100x5 comes before the placements. The final line is
 * printed by the exit list, after the texture summary.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class ExampleTests
{
    [Fact]
    public void TheExamplePlacesRectsAndFreesItsTexturesFromTheExitListAtProcessEnd()
    {
        string example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe");
        // The first two arguments give the maximum texture size; each later argument is a rect
        // written as WxH.
        var start = new ProcessStartInfo("mono", "\"" + example + "\" 64 64 40x40 30x20 20x30 100x5")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        using (Process process = Process.Start(start))
        {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            // Blank lines are dropped, so only the text and order of the lines are compared.
            Assert.Equal(
                new[]
                {
                    "rect 100x5 does not fit in 64x64",
                    "rect 40x40 on texture 0 at (0,0)",
                    "rect 30x20 on texture 0 at (0,40)",
                    "rect 20x30 on texture 0 at (40,0)",
                    "texture 0: 64x64, 3 rects",
                    "at exit: freeing 1 textures",
                },
                output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
