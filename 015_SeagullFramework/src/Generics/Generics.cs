/*
 * Provides a generic helper that exchanges two variables by reference.
 */
namespace Seagull.Framework.Generics
{
    public class Generics
    {
        public static void Swap<T>(ref T item1, ref T item2)
        {
            T temp = item2;
            item2 = item1;
            item1 = temp;
        }
    }
}
