/*
 * Pairs an optional message text with a ResponseMessageType, which is Info unless the constructor
 * is given another.
 */
namespace Application.Common.Models;

public class ResponseMessage
{
    public ResponseMessage(string? message, ResponseMessageType messageType = ResponseMessageType.Info)
    {
        Message = message;
        MessageType = messageType;
    }

    public string? Message { get; set; }
    public ResponseMessageType MessageType { get; set; }
}
