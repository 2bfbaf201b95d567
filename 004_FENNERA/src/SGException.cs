/*
 * Exception carrying a string error code and message, convertible to and from SGError.
 * Constructors without a code use "1001". Wrapping another exception keeps its code and message
 * when it is an SGException. The static properties build a new localized exception on each access.
 */
using FENNERA.Executor;

namespace FENNERA
{
    public class SGException : System.Exception
    {
        public readonly string code;

        public readonly string errMsg;

        public SGException(int code, string errMsg) : base($"code:{code} errMsg:{errMsg}")
        {
            // Integer codes are stored as text, e.g. 404 becomes "404".
            this.code = code.ToString();
            this.errMsg = errMsg;
        }

        public SGException(string code, string errMsg) : base($"code:{code} errMsg:{errMsg}")
        {
            this.code = code;
            this.errMsg = errMsg;
        }
        
        public SGException(string errMsg) : base($"code:1001 errMsg:{errMsg}")
        {
            this.code = "1001";
            this.errMsg = errMsg;
        }

        public SGException(System.Exception exception) : base($"code:1001 errMsg:{exception.Message}")
        {
            if (exception is SGException sgex)
            {
                this.code = sgex.code;
                this.errMsg = sgex.errMsg;
            }
            else
            {
                this.code = "1001";
                this.errMsg = exception.Message;
            }
        }

        public SGException(SGError err) : base($"code:{err.code} errMsg:{err.errMsg}")
        {
            this.code = err.code;
            this.errMsg = err.errMsg;
        }

        /// <summary>
        /// A fresh SGError is built from the fields on each access; ToString and ConciseString both
        /// format through it.
        /// </summary>
        public SGError Error => new SGError(this.code, this.errMsg);

        /// <summary>
        /// Uses code "1102" with the text LanguageExecutor returns for the Account_Not_Login key.
        /// </summary>
        public static SGException NotLoginException =>
            new SGException("1102", LanguageExecutor.GetString("Account_Not_Login"));
        
        public static SGException NotSupportException => new SGException(LanguageExecutor.GetString("Not_Support"));
        

        public override string ToString() => Error.ToString();

        public string ConciseString() => Error.ConciseString();
    }
}
