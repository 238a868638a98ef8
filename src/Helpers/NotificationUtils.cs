/*
 * Queues one notification for a later view by writing the message, a type string and a position
 * flag into the controller's TempData. The four public methods differ only in the fixed type
 * string they pass: "danger", "success", "primary" or "warning". Each call writes the same three
 * keys, so a second call in one request overwrites the first.
 */
using Application.Common.Models;
using Microsoft.AspNetCore.Mvc;

namespace Application.Common.Helpers;

public static class NotificationUtils
{
    public static void AddErrorMessage(Controller controller, string message, bool positionFixed = false)
    {
        NotificationMessage(controller, message, "danger", positionFixed);
    }

    public static void AddSuccessMessage(Controller controller, string message, bool positionFixed = false)
    {
        NotificationMessage(controller, message, "success", positionFixed);
    }

    public static void AddInfoMessage(Controller controller, string message, bool positionFixed = false)
    {
        NotificationMessage(controller, message, "primary", positionFixed);
    }

    public static void AddWarningMessage(Controller controller, string message, bool positionFixed = false)
    {
        NotificationMessage(controller, message, "warning", positionFixed);
    }

    private static void NotificationMessage(Controller controller, string message, string notificationType, bool positionFixed)
    {
        controller.TempData["NotificationMessage"] = message;
        controller.TempData["NotificationType"] = notificationType;
        controller.TempData["NotificationPositionFixed"] = positionFixed;
    }
}
