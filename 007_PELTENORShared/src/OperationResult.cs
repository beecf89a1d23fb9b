/*
 * Carries an operation's outcome as a success flag, a message and a string failure code. Static
 * factories build common results, and the Is... properties test for them. Codes are
 * GeneralFailureCodes names from ToString, such as "InvalidParameters", so checks compare text
 * exactly and case-sensitively.
 */
namespace PELTENOR.Shared
{
    public class OperationResult
    {
        public bool Success { get; set; }

        public string Message { get; set; } = string.Empty;

        public string FailureCode { get; set; } = string.Empty;

        /// <summary>
        /// True only for a failed result whose code matches the name; a successful result carrying
        /// the same code still gives false.
        /// </summary>
        public bool IsInvalidParameters => !Success && FailureCode == GeneralFailureCodes.InvalidParameters.ToString();

        public bool IsFileDoesNotExist => !Success && FailureCode == GeneralFailureCodes.FileDoesNotExist.ToString();

        public bool IsNothingToDo => !Success && FailureCode == GeneralFailureCodes.NothingToDo.ToString();

        public OperationResult(bool success, string message = "", string failureCode = "")
        {
            Success = success;
            // A null message or code is stored as empty, so results built here never hold null.
            Message = message ?? string.Empty;
            FailureCode = failureCode ?? string.Empty;
        }

        public static OperationResult Ok(string message = "") => new OperationResult(true, message);

        /// <summary>
        /// Tags the failure as UnknownError, so none of the Is... checks report true for it.
        /// </summary>
        public static OperationResult Fail(string message) => 
            new OperationResult(false, message, GeneralFailureCodes.UnknownError.ToString());

        public static OperationResult Fail(string message, string failureCode) =>
            new OperationResult(false, message, failureCode);

        public static OperationResult InvalidParameters(string message = "The provided parameters are invalid.") =>
            new OperationResult(false, message, GeneralFailureCodes.InvalidParameters.ToString());

        public static OperationResult FileDoesNotExist(string fileName) =>
            new OperationResult(false, "File does not exist: " + fileName, GeneralFailureCodes.FileDoesNotExist.ToString());

        public static OperationResult NothingToDo(string message = "There is nothing to do.") =>
            new OperationResult(false, message, GeneralFailureCodes.NothingToDo.ToString());
    }
}
