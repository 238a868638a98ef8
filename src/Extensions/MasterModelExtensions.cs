/*
 * Stores and reads the page's master model in a view data dictionary under one shared key.
 * GetMasterModel returns whatever AddMasterModel stored, or null when nothing is there or the
 * stored object is of another type.
 */
using Application.Common.Models.Cms;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Application.Common.Extensions
{
    public static class MasterModelExtensions
    {
        public static IMasterModel GetMasterModel(this ViewDataDictionary viewData) =>
            viewData[IMasterModel.ViewDataId] as IMasterModel;

        public static T GetMasterModel<T>(this ViewDataDictionary viewData)
            where T : class =>
            viewData.GetMasterModel() as T;

        public static void AddMasterModel(this ViewDataDictionary viewData, IMasterModel masterModel) =>
            viewData[IMasterModel.ViewDataId] = masterModel;
    }
}
