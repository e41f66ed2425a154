/*
 * Holds fixed user-facing message texts as public constants that other code reads as Strings.NAME.
 * NOT_IMPLEMENTED and COMING_SOON differ only in letter case.
 */
namespace Library
{
    /// <summary>
    /// Defines string constants that are globally used.
    /// </summary>
    public  class Strings
    {
        public const string NO_INTERNET_TOAST = "No Internet Connection Available";
        public const string FB_LOGIN_ERROR = "There was some error while logging to facebook. Please check your internet connection and try loggin again";
        public const string COMING_SOON = "Coming Soon!";
        public const string NUDGE_SENT_RECENTLY = "A nudge was recently sent, please try after some time";
        public const string NOT_IMPLEMENTED = "Coming soon!";
    }

}
