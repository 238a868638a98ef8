/*
 * Reflection helpers: one reads a single attribute from a named property, the other copies an
 * object's public properties into a new ViewDataDictionary seeded from an existing one.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Application.Common.Extensions;

public static class ObjectExtensions
{
    public static T GetAttribute<T>(this object instance, string propertyName) where T : Attribute
    {
        var type = typeof(T);

        var propertyInfo = instance.GetType().GetProperty(propertyName);

        if (propertyInfo != null)
        {
            // Returns null only when no such property exists. If the property exists but lacks the
            // attribute, First throws.
            return (T)propertyInfo.GetCustomAttributes(type, false).First();
        }

        return null;
    }

    public static ViewDataDictionary ToViewDataDictionary(this object values, ViewDataDictionary viewData)
    {
        var viewDataDictionary = new ViewDataDictionary(viewData);

        var propertyDescriptorCollection = TypeDescriptor.GetProperties(values);

        foreach (PropertyDescriptor propertyDescriptor in propertyDescriptorCollection)
        {
            // Add throws if a property name is already a key copied over from viewData.
            viewDataDictionary.Add(propertyDescriptor.Name, propertyDescriptor.GetValue(values));
        }

        return viewDataDictionary;
    }
}
