namespace Library
{
    /// <summary>
    /// The directions Pair.comparePair returns.
    /// </summary>
    public class LibraryConstants
    {
        public const int DIRECTION_NORTH = 1;
        public const int DIRECTION_WEST = 2;
    }
}
