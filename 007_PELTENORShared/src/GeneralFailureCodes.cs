/*
 * Lists general failure reasons; OperationResult stores their names as strings.
 */
namespace PELTENOR.Shared
{
    public enum GeneralFailureCodes
    {
        UnknownError = 0,
        InvalidParameters = 1,
        FileDoesNotExist = 2,
        NothingToDo = 3
    }
}
