using System.Collections.Generic;

namespace Seagull.Framework.Extensions
{
    /// <summary>
    /// List extension.
    /// </summary>
    public static class ListExtension
    {
        /// <summary>
        /// Gets whether the instance has a previous element for the specified current position.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="currentItem"></param>
        /// <returns></returns>
        public static bool HasPrevious<T>(this IList<T> list, T currentItem)
        {
            // default(T) is null for reference types.
            if (currentItem == null)
            {
                return false;
            }

            return list.IndexOf(currentItem) - 1 >= 0;
        }

        /// <summary>
        /// Gets whether the instance has a next element for the specified current position.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="currentItem"></param>
        /// <returns></returns>
        public static bool HasNext<T>(this IList<T> list, T currentItem)
        {
            // default(T) is null for reference types.
            if (currentItem == null)
            {
                return false;
            }

            int currentIndex = list.IndexOf(currentItem);

            return currentIndex >= 0 && (currentIndex + 1) < list.Count;
        }

        /// <summary>
        /// Gets the item next to the specified current item.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="currentItem"></param>
        /// <param name="loop"></param>
        /// <returns></returns>
        public static T Next<T>(this IList<T> list, T currentItem, bool loop = false)
        {
            // default(T) is null for reference types.
            if (currentItem == null)
            {
                return default(T);
            }

            int nextIndex = list.IndexOf(currentItem) + 1;

            if (nextIndex < list.Count)
            {
                return list[nextIndex];
            }

            if (loop == false)
            {
                return default(T);
            }

            return list[0];
        }

        /// <summary>
        /// Gets the item before the specified current item.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="currentItem"></param>
        /// <param name="loop"></param>
        /// <returns></returns>
        public static T Previous<T>(this IList<T> list, T currentItem, bool loop = false)
        {
            // default(T) is null for reference types.
            if (currentItem == null)
            {
                return default(T);
            }

            int previousIndex = list.IndexOf(currentItem) - 1;

            if (previousIndex >= 0)
            {
                return list[previousIndex];
            }

            if (loop == false)
            {
                return default(T);
            }

            return list[list.Count - 1];
        }
    }
}
