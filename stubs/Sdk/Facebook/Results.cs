// Stand-in for the Facebook SDK for Unity's result interfaces (IResult, ILoginResult, IGraphResult,
// IAppRequestResult, IShareResult, IPayResult); sign-in and sharing are not rebuilt.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
        IEnumerable<string> To { get; }
    }

    public interface IShareResult : IResult
    {
    }

    public interface IPayResult : IResult
    {
    }

    /// <summary>
    /// The one answer the stand-in gives: cancelled, with an error text and no data.
    /// </summary>
    internal class StandInResult : ILoginResult, IGraphResult, IAppRequestResult, IShareResult, IPayResult
    {
        public StandInResult(string error)
        {
            Error = error;
            RawResult = "{\"cancelled\":true,\"error\":\"" + error.Replace("\"", "\\\"") + "\"}";
            ResultDictionary = new Dictionary<string, object> { { "cancelled", true }, { "error", error } };
        }

        public string Error { get; private set; }

        public IDictionary<string, object> ResultDictionary { get; private set; }

        public string RawResult { get; private set; }

        public bool Cancelled
        {
            get { return true; }
        }

        public AccessToken AccessToken
        {
            get { return null; }
        }

        public IEnumerable<string> To
        {
            get { return null; }
        }
    }
}
