/*
 * Declares an empty class whose only member is a constructor that does nothing.
 */
namespace AimoEffect
{
    class SimpleTransition
    {
        public SimpleTransition() { }
    }
}
