namespace AimoFX
{
    /// <summary>
    /// Extension methods for program output
    /// </summary>
    public static class Output
    {
        /// <summary>
        /// Hook for application debug output; currently writes nothing
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="args">Optional: parameters to add to the write string</param>
        public static void ToConsole(string msg, params string[] args)
        {
        }
    }
}
