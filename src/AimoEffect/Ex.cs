/*
 * Provides console output controlled by a static switch, plus small extension helpers for WPF
 * points, vectors and sizes and for turning device IDs into hex strings.
 */
namespace AimoEffect
{
    using System;
    using System.Linq;
    using System.Windows;

    public static class Ex
    {
        public static bool bUseOutput;

        /// <summary>
        /// Prints only when bUseOutput is set. A trailing bool argument chooses between WriteLine
        /// and Write. Float and double arguments are rounded to three decimals and null arguments
        /// become "NULL", which changes the caller's args array in place. For example,
        /// Output("{0}", 1.23456) prints 1.235.
        /// </summary>
        public static void Output(object msg, params object[] args)
        {
            // As I want to add a parameter to this method, we have to do like this, as an optional parameter is not CLS-Compliant.
            bool NewLine = true;

            int size = args.Length;
            string format = msg.ToString();
            if (size > 0)
                if (args[args.Length - 1] != null &&  args[args.Length - 1].GetType() == typeof(bool))
                    NewLine = (bool)args[args.Length - 1];

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] != null)
                {
                    var a = args[i];
                    var t = a.GetType();
                    if (t == typeof(float) || t == typeof(double))
                    {
                        double d = Math.Round(double.Parse(a.ToString()), 3);
                        args[i] = d;
                    }
                }
                else
                    args[i] = "NULL";
            }

            if (bUseOutput && NewLine)
                Console.WriteLine(string.Format(format, args));
            else if (bUseOutput)
                Console.Write(string.Format(format, args));
        }

        /// <summary>
        /// Returns the straight-line distance between the two points.
        /// </summary>
        public static double DistanceTo(this Point from, Point to)
        {
            Vector vec = to - from;
            return vec.Length;
        }

        public static Vector ToVector(this Point pt)
        {
            return new Vector(pt.X, pt.Y);
        }

        public static Point ToPoint(this Vector v)
        {
            return new Point(v.X, v.Y);
        }

        public static Point GetMiddlePoint(this Size sz)
        {
            return new Point(sz.Width / 2.0, sz.Height / 2.0);
        }

        /// <summary>
        /// Formats each ID as four uppercase hex digits, so 418 becomes "01A2".
        /// </summary>
        public static string[] ToStringArray(this int[] other)
        {
            var arr = new string[other.Length];
            for (int i = 0; i < other.Length; i++)
            {
                arr[i] = other[i].ToString("X4");
            }
            return arr;
        }
    }
}
