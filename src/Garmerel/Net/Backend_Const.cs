/*
 * Holds fixed connectivity-check settings: a main and an alternative ping address, plus two
 * timeout values.
 */
namespace Garmerel.Net
{
    public static class Backend_CONST
    {
        public const string PING_URL_MAIN = "http://cdn7.pinghost.example/ping.txt";
        public const string PING_URL_ALTERNATIVE = "http://cdn2.pinghost.example/ping.txt";
        public const int PING_REQUEST_TIMEOUT = 2500;
        public const int INTERNET_CHECK_TIMEOUT = 5;
    }
}
