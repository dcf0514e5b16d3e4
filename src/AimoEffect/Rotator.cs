/*
 * Keeps one static counter that steps through 0 to 4 and wraps in both directions: Up from 4 gives
 * 0, and Down from 0 gives 4.
 */
namespace AimoEffect
{
    public static class Rotator
    {
        static int number = 0;
        static int max = 4;

        public static int Up()
        {
            if(number + 1 > max)
                number = 0;
            else
                number = number + 1;

            return number;
        }

        public static int Down()
        {
            if (number - 1 < 0)
                number = max;
            else
                number = number - 1;


            return number;
        }

    }
}
