namespace Elvedex.Common
{
    /// <summary>
    /// расширения для работы с массивом
    /// </summary>
    public static class ArrayWorker
    {
        /// <summary>
        /// получить индекс минимального элемента
        /// </summary>
        /// <param name="array">массив</param>
        /// <returns>индекс</returns>
        public static int GetMinIndex(this double[] array)
        {
            // An empty array gives -1 rather than throwing, so callers must check for -1 before
            // indexing.
            if (array.Length == 0)
                return -1;

            var minIndex = 0;

            for (int i = 0; i < array.Length; i++)
            {
                // A strict comparison keeps the first of equal minimums, e.g. {3, 1, 1} gives 1. A
                // NaN at index 0 is never replaced.
                if (array[i] < array[minIndex])
                {
                    minIndex = i;
                }
            }

            return minIndex;
        }


    }
}
