/*
 * Four kinds of outcome for a response message: success, error, info and warning.
 */
namespace Application.Common.Models;

public enum ResponseMessageType
{
    Success,
    Error,
    Info,
    Warning
}
