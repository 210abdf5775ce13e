/*
 * Converts a .bmp image, named without its extension on the command line, into an assembler text
 * file of .db byte rows. Each pixel's channels are scaled down to either 8-bit (2 bits blue, 3
 * green, 3 red) or 16-bit (5/6/5) packed values. Main checks the two arguments, picks channel
 * maxima from the mode flag, then walks pixels row by row, starting a new .db line after 20 bytes.
 * In 8-bit mode it also writes cindex.asm, a table giving the 16-bit colour for every packed 8-bit
 * value.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;

namespace BmpTo84c
{
    class Program
    {
        static void Main(string[] args)
        {
            // Header
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("bmpto84c - by Alex Morgan - www.toolmaker.example");
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine("Converts .bmp files to .asm files suitable for use in TI-84+C");
            Console.WriteLine("Z80 Assembly programs");
            Console.ResetColor();

            // Exactly two arguments are expected, the mode flag then the base file name; anything
            // else prints usage and exits before any file is opened or created.
            if (args.Length != 2)
            {
                usage();
                return;
            }

            if (args[0] != "-8" && args[0] != "-16")
            {
                usage();
                return;
            }

            // Setup for the largest value of each color channel
            int redMax;
            int greenMax;
            int blueMax;

            // Each maximum is the largest value its bit field can hold: 3 fits 2 bits, 7 fits 3,
            // 31 fits 5 and 63 fits 6.
            if (args[0] == "-8")
            {
                blueMax = 3;
                greenMax = 7;
                redMax = 7;
            }
            else
            {
                blueMax = 31;
                greenMax = 63;
                redMax = 31;
            }

            // Bitmap from parameter
            Bitmap image = new Bitmap(args[1] + ".bmp");

            // ASM output file
            TextWriter tw = new StreamWriter(args[1] + ".asm");

            // Image width and height
            int width = image.Width;
            int height = image.Height;

            // Current position
            int count = 0;

            // File header
            tw.WriteLine("; converted to Z80 ASM format with bmpto84c by Alex Morgan");
            if (args[0] == "-8")
            {
                tw.WriteLine("; 8-bit BGR format");
            }
            else
            {
                tw.WriteLine("; 16-bit BGR format");
            }
            tw.WriteLine();

            // Convert loop
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    // Starting line?
                    if (count == 0)
                    {
                        tw.Write(".db ");
                    }
                    else
                    {
                        tw.Write(",");
                    }

                    // Get pixel and convert
                    Color pixel = image.GetPixel(i, j);
                    // Scales a 0–255 channel to 0..max with rounding; in 8-bit mode a green of 200
                    // gives 200/255*7 ≈ 5.49, which rounds to 5.
                    byte blue = (byte)Math.Round((((float)pixel.B) / 255) * blueMax);
                    byte green = (byte)Math.Round((((float)pixel.G) / 255) * greenMax);
                    byte red = (byte)Math.Round((((float)pixel.R) / 255) * redMax);

                    // 8-bit or 16-bit output
                    if (args[0] == "-8")
                    {
                        // BGR format, 0bBBGGGRRR, 8-bits
                        byte final = (byte)((blue << 6) | (green << 3) | (red));
                        // The byte is written as decimal text, not as raw binary.
                        tw.Write(final);
                        count++;
                    }
                    else
                    {
                        // BGR format, 0bBBBBBGGGGGGRRRRR, 16 bits
                        ushort tmp = (ushort)((blue << 11) | (green << 5) | (red));
                        // The 16-bit value is split into low and high bytes, and the high byte is
                        // written first; white packs to 0xFFFF and is written as 255,255.
                        byte temp1 = (byte)(tmp);
                        byte temp2 = (byte)(tmp >> 8);
                        tw.Write(temp2 + "," + temp1);
                        count += 2;
                    }

                    // Work out if we need to begin a new line
                    if (count >= 20)
                    {
                        tw.Write("\n");
                        count = 0;
                    }
                }
            }

            // Write file footer
            tw.Write("\n\n");
            tw.WriteLine(".end");

            // Flush output file
            tw.Close();

            // cindex.asm goes to the working directory rather than beside the input, and each
            // 8-bit run overwrites it.
            if (args[0] == "-8")
            {
                // Write color index file
                TextWriter c = new StreamWriter("cindex.asm");
                count = 0;

                // File Header
                c.WriteLine("; color index file for 8-bit mode created by bmpto84c by Alex Morgan");

                // With blue outermost and red innermost, entry n corresponds to the packed value n
                // = blue<<6 | green<<3 | red, giving 4*8*8 = 256 entries of two bytes each.
                for (byte blue = 0; blue <= 3; blue++)
                {
                    // Each small field is stretched back to the 5/6/5 range; blue 1 becomes 1/3*31
                    // ≈ 10.33, rounded to 10. With green 7 (63) and red 0, the entry is 0x57E0,
                    // written as 87,224.
                    byte convertBlue = (byte)Math.Round((((float)blue)/3) * 31);

                    for (byte green = 0; green <= 7; green++)
                    {
                        byte convertGreen = (byte)Math.Round((((float)green)/7) * 63);

                        for (byte red = 0; red <= 7; red++)
                        {
                            if (count == 0)
                            {
                                c.Write(".db ");
                            }
                            else
                            {
                                c.Write(",");
                            }

                            byte convertRed = (byte)Math.Round((((float)red)/7) * 31);

                            ushort tmp = (ushort)((convertBlue << 11) | (convertGreen << 5) | (convertRed));
                            byte temp1 = (byte)(tmp);
                            byte temp2 = (byte)(tmp >> 8);
                            c.Write(temp2 + "," + temp1);
                            count += 2;

                            if (count >= 20)
                            {
                                c.Write("\n");
                                count = 0;
                            }
                        }
                    }
                }

                // Write file Footer
                c.Write("\n\n");
                c.WriteLine(".end");

                // Flush output file
                c.Close();
            }

            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("Success! Output file is " + args[1] + ".asm");
            if (args[0] == "-8")
            {
                Console.WriteLine("Color index file is cindex.asm");
            }
            Console.ResetColor();
        }

        /// <summary>
        /// Prints the expected command syntax; Main calls it when the argument count or mode flag
        /// is wrong.
        /// </summary>
        static void usage()
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("USAGE: bmpto84c -8|16 <inputfile> (no extension)");
            Console.WriteLine("eg. bmpto84c -8 logo");
            Console.WriteLine("-8  = 8-bit mode");
            Console.WriteLine("-16 = 16-bit mode");
            Console.ResetColor();
        }
    }
}
