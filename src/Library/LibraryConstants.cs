// Own class the scripts use (it was missing): the directions Pair.comparePair returns.
namespace Library
{
    public class LibraryConstants
    {
        public const int DIRECTION_NORTH = 1;
        public const int DIRECTION_WEST = 2;
    }
}
