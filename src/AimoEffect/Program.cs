/*
 * Runs a console loop that drives an AimoEffect instance from the keyboard. It initializes the
 * effect with pids {11815}, starts it, and then polls about every 33 ms. Each recognized key maps
 * to one SendEvent, UpdatePIDs or UpdateMuteSpeed call. Escape waits for the effect to stop and
 * reset, then exits the process.
 */
using System;
using System.Threading;
using System.Windows;

using AimoEffect;

namespace AimoEffect
{
    class Program
    {
        static void Main(string[] args)
        {

            var effect = new AimoEffect();

            // Held-rotation flags: while either is true, the loop sends its event on every pass.
            bool counterclockwise = false;
            bool clockwise = false;

            int[] pids = new int[] { 11815 };

            effect.Init(pids, true);
            effect.Start();

            // Alternates between true and false on each Divide press.
            bool light = true;
            effect.UpdatePIDs(new int[] { 11815 });

            while(true)
            {
                #region event instances

                if (clockwise)
                {
                    effect.SendEvent(9, -2, 0, 0, 0, 0, 0);
                }

                if (counterclockwise)
                {
                    effect.SendEvent(9, 2, 0, 0, 0, 0, 0);
                }

                #endregion

                if (Console.KeyAvailable)
                {
                    var key = Console.ReadKey();

                    if (key.Key == ConsoleKey.Escape)
                    {
                        while (!effect.StopB()) ;
                        while (!effect.ResetB()) ;
                        // Exit comes only after StopB and then ResetB have each returned true; the
                        // loops above spin until they do.
                        Environment.Exit(0);
                        return;
                    }
                    else if (key.Key == ConsoleKey.Home)
                    {
                        // Home, End and PageUp switch the active pid set to both ids, to 12410
                        // only, and to 11815 only.
                        pids = new int[] { 11815, 12410 };
                        effect.UpdatePIDs(pids);
                    }
                    else if (key.Key == ConsoleKey.End)
                    {
                        pids = new int[] { 12410 };
                        effect.UpdatePIDs(pids);
                    }
                    else if (key.Key == ConsoleKey.PageUp)
                    {
                        pids = new int[] { 11815 };
                        effect.UpdatePIDs(pids);
                    }

                    else if (key.Key == ConsoleKey.Divide)
                    {
                        // Convert.ToInt32 turns the bool into 1 or 0, so successive presses
                        // alternate the second argument.
                        effect.SendEvent(0, Convert.ToInt32(light), 5, 0, 255, 0, 0);
                        light = !light;
                    }
                  
                    else if (key.Key == ConsoleKey.Subtract)
                    {
                        // The argument pair has the same shape as CircleMuteEvent.UpdateSpeed's
                        // (newSpeed, direction), with a zero speed and a signed step.
                        effect.UpdateMuteSpeed(0, -1);
                    }
                    else if (key.Key == ConsoleKey.Add)
                    {
                        effect.UpdateMuteSpeed(0, 1);
                    }

                    else if (key.Key == ConsoleKey.LeftArrow)
                    {
                        Console.CursorLeft = 0;
                        // Left and right arrows send event 9 with second argument -3 and 3, down
                        // and up send -1 and 1, and the held-rotation flags use -2 and 2.
                        effect.SendEvent(9, -3, 0, 0, 0, 0, 0);
                    }
                    else if (key.Key == ConsoleKey.RightArrow)
                    {
                        Console.CursorLeft = 0;
                        effect.SendEvent(9, 3, 0, 0, 0, 0, 0);
                    }
                    else if (key.Key == ConsoleKey.DownArrow)
                    {
                        effect.SendEvent(9, -1, 5, 11815, 255, 0, 0);
                    }
                    else if (key.Key == ConsoleKey.UpArrow)
                    {
                        effect.SendEvent(9, 1, 5, 11815, 255, 0, 0);
                    }
                    #region click events

                    else if (key.Key == ConsoleKey.NumPad1)
                    {
                        // NumPad1 to NumPad6 send event 6 with second arguments 5 down to 0 for
                        // pid 12350; NumPad7 and NumPad9 send 1 and 4 for 11815.
                        effect.SendEvent(6, 5, 5, 12350, 255, 0, 0);
                    }

                    else if (key.Key == ConsoleKey.NumPad2)
                    {
                        effect.SendEvent(6, 4, 5, 12350, 255, 0, 0);
                    }

                    else if (key.Key == ConsoleKey.NumPad3)
                    {
                        effect.SendEvent(6, 3, 5, 12350, 255, 0, 0);
                    }

                    else if (key.Key == ConsoleKey.NumPad4)
                    {
                        effect.SendEvent(6, 2, 5, 12350, 255, 0, 0);
                    }

                    else if (key.Key == ConsoleKey.NumPad5)
                    {
                        effect.SendEvent(6, 1, 5, 12350, 255, 0, 0);
                    }

                    else if (key.Key == ConsoleKey.NumPad6)
                    {
                        effect.SendEvent(6, 0, 5, 12350, 255, 0, 0);
                    }

                    else if (key.Key == ConsoleKey.NumPad7)
                    {
                        effect.SendEvent(6, 1, 5, 11815, 255, 0, 0);
                    }

                    else if (key.Key == ConsoleKey.NumPad9)
                    {
                        effect.SendEvent(6, 4, 5, 11815, 255, 0, 0);
                    }
                    else if (key.Key == ConsoleKey.A)
                    {
                        // A and S both send event 8 and differ only in the third argument, 1
                        // versus 0.
                        effect.SendEvent(8, 4, 1, 11815, 0, 0, 0);
                    }
                    else if (key.Key == ConsoleKey.S)
                    {
                        effect.SendEvent(8, 4, 0, 11815, 0, 0, 0);
                    }

                    else if (key.Key == ConsoleKey.D1)
                    {
                        // Rotator.Up steps the shared counter forward and wraps from 4 to 0.
                        var rot = Rotator.Up();

                        byte r = 0, g = 0, b = 0;

                        // Every value Rotator returns, 0 to 4, has a case, so the zero defaults
                        // are always replaced. In order the cases give red, yellow, green, cyan
                        // and magenta.
                        switch (rot)
                        {
                            case 0:
                                r = 255;
                                g = 0;
                                b = 0;
                                break;
                            case 1:
                                r = 255;
                                g = 255;
                                b = 0;
                                break;
                            case 2:
                                r = 0;
                                g = 255;
                                b = 0;
                                break;
                            case 3:
                                r = 0;
                                g = 255;
                                b = 255;
                                break;
                            case 4:
                                r = 255;
                                g = 0;
                                b = 255;
                                break;
                        }

                        // D1 sends event 1 with second argument 1, and D2 sends the same event
                        // with 0; each carries the chosen color.
                        effect.SendEvent(1, 1, 0, 0, r, g, b);
                    }
                    else if (key.Key == ConsoleKey.D2)
                    {
                        // Down shares the counter with Up, so D1 and D2 move back and forth
                        // through the same five colors.
                        var rot = Rotator.Down();

                        byte r = 0, g = 0, b = 0;

                        switch (rot)
                        {
                            case 0:
                                r = 255;
                                g = 0;
                                b = 0;
                                break;
                            case 1:
                                r = 255;
                                g = 255;
                                b = 0;
                                break;
                            case 2:
                                r = 0;
                                g = 255;
                                b = 0;
                                break;
                            case 3:
                                r = 0;
                                g = 255;
                                b = 255;
                                break;
                            case 4:
                                r = 255;
                                g = 0;
                                b = 255;
                                break;
                        }

                        effect.SendEvent(1, 0, 0, 0, r, g, b);
                    }

                    #endregion
                }

                // About 30 loop passes per second.
                Thread.Sleep(33);
            }
        }
    }
}
