/*
 * Error value with a string code and a message. Constructors that take no code, and so also
 * SubError, set code "1001", and ToString joins the two as "code:<code>  errMsg:<message>".
 */
namespace FENNERA {
    public class SGError {
        public readonly string code;
        public readonly string errMsg;

        public SGError () {
            this.code = "1001"; //未知错误
        }

        public SGError (int code, string errMsg) {
            // Numeric codes are stored as text, so 404 becomes "404".
            this.code = code.ToString ();
            this.errMsg = errMsg;
        }
        public SGError (string code, string errMsg) {
            this.code = code;
            this.errMsg = errMsg;
        }

        public SGError (string errMsg) {
            this.code = "1001"; //未知错误
            this.errMsg = errMsg;
        }

        public SGError (System.Exception exception) {
            this.code = "1001"; //未知错误
            // A null exception throws NullReferenceException here.
            this.errMsg = exception.Message;
        }

        public override string ToString () {
            return "code:" + code + "  errMsg:" + errMsg;
        }

        public string ConciseString () {
            string tmp = ToString ();
            // Keeps only the first 150 characters. A 200-character ToString result comes back cut
            // to 150, while a 40-character one is returned unchanged.
            if (tmp.Length > 150) {
                return tmp.Substring (0, 150);
            } else {
                return tmp;
            }
        }

        public static SGError SubError (string code, string err) {
            // Folds the sub-code into the message: SubError("7", "x") yields code "1001" and
            // errMsg "subCode:7 err:x".
            return new SGError ("subCode:" + code + " err:" + err);
        }
        public static SGError SubError (int code, string err) {
            return new SGError (string.Format ("subCode:{0} err:{1}", code, err));
        }
    }
}
