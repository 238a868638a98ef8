/*
 * Holds only the view-data key used for the master model.
 */
namespace Application.Common.Models.Cms;

public class IMasterModel
{
    public static readonly string ViewDataId = "MasterModel";
}
