using System.ComponentModel;
using Application.Common.Extensions;
using Application.Common.Helpers;
using Application.Common.Models.Cms;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Moq;

namespace Application.Common.Tests;

public class CollectionAndViewDataTests
{
    private static ViewDataDictionary ViewData() => new(new EmptyModelMetadataProvider(), new ModelStateDictionary());

    /// <summary>
    /// GetValueOrDefault treats a stored null like a missing key. GetOrAdd keeps an existing value,
    /// and TryUpdate never adds a key.
    /// </summary>
    [Fact]
    public void Dictionaries_give_defaults_add_once_and_update_only_existing_keys()
    {
        IDictionary<string, string?> stored = new Dictionary<string, string?> { ["null"] = null, ["a"] = "1" };
        var dictionary = new Dictionary<string, int> { ["a"] = 1 };

        Assert.Equal("1", stored.GetValueOrDefault("a", "x"));
        Assert.Equal("x", stored.GetValueOrDefault("null", "x"));
        Assert.Equal("x", stored.GetValueOrDefault("missing", "x"));
        Assert.Equal(1, dictionary.GetOrAdd("a", 2));
        Assert.Equal(3, dictionary.GetOrAdd("b", 3));
        Assert.True(dictionary.TryUpdate("a", 5));
        Assert.False(dictionary.TryUpdate("c", 6));
        Assert.Equal(new Dictionary<string, int> { ["a"] = 5, ["b"] = 3 }, dictionary);
    }

    /// <summary>
    /// Stored values are converted to the requested type. A failed conversion gives the default
    /// instead of throwing.
    /// </summary>
    [Fact]
    public void ViewData_and_TempData_values_are_converted_or_defaulted()
    {
        var viewData = ViewData();
        viewData["count"] = "42";
        viewData["big"] = long.MaxValue;
        viewData["text"] = "x";
        var tempData = new TempDataDictionary(new DefaultHttpContext(), Mock.Of<ITempDataProvider>()) { ["flag"] = "true", ["text"] = "x" };

        Assert.Equal(42, viewData.GetValueOrDefault("count", 0));
        // long.MaxValue does not fit in an int, so the default -1 comes back.
        Assert.Equal(-1, viewData.GetValueOrDefault("big", -1));
        Assert.Equal(-1, viewData.GetValueOrDefault("text", -1));
        Assert.Equal(-1, viewData.GetValueOrDefault("missing", -1));
        Assert.True(tempData.GetValueOrDefault("flag", false));
        // The same "x" gives -1 when read as an int but "x" when read as a string.
        Assert.Equal(-1, tempData.GetValueOrDefault("text", -1));
        Assert.Equal("x", tempData.GetValueOrDefault("text", "default"));
    }

    [Fact]
    public void Sequences_have_a_value_and_an_index()
    {
        // A null sequence counts as having no value rather than throwing.
        Assert.False(((IEnumerable<int>)null!).HasValue());
        Assert.False(Array.Empty<int>().HasValue());
        // WithIndex pairs each item with its zero-based position.
        Assert.Equal(new[] { ("a", 0), ("b", 1) }, new[] { "a", "b" }.WithIndex());
    }

    private class Model
    {
        [DisplayName("Name shown")] public string Name { get; set; } = "Jane";
        public int Age { get; set; } = 30;
    }

    [Fact]
    public void Attributes_and_view_data_come_from_an_objects_properties()
    {
        var viewData = ViewData();
        viewData["existing"] = "kept";

        var result = new { Name = "Jane", Age = 30 }.ToViewDataDictionary(viewData);

        Assert.Equal("Name shown", new Model().GetAttribute<DisplayNameAttribute>("Name").DisplayName);
        // A property that does not exist gives null, but Age, which exists without the attribute,
        // throws.
        Assert.Null(new Model().GetAttribute<DisplayNameAttribute>("Missing"));
        Assert.Throws<InvalidOperationException>(() => new Model().GetAttribute<DisplayNameAttribute>("Age"));
        // Existing entries are kept, and the anonymous object's properties are added beside them.
        Assert.Equal(("kept", "Jane", 30), (result["existing"], result["Name"], result["Age"]));
        // A property whose name is already in the view data throws instead of overwriting it.
        Assert.Throws<ArgumentException>(() => new { existing = 1 }.ToViewDataDictionary(viewData));
    }

    private class SiteModel : IMasterModel;

    [Fact]
    public void The_master_model_is_kept_in_view_data()
    {
        var viewData = ViewData();
        Assert.Null(viewData.GetMasterModel());

        var model = new SiteModel();
        viewData.AddMasterModel(model);

        Assert.Same(model, viewData.GetMasterModel());
        Assert.Same(model, viewData.GetMasterModel<SiteModel>());
        // The typed getter gives null when the stored model is not of that type.
        Assert.Null(viewData.GetMasterModel<string>());
    }

    private class PageController : Controller;

    [Fact]
    public void Notifications_set_the_three_TempData_keys_for_each_kind()
    {
        var controller = new PageController { TempData = new TempDataDictionary(new DefaultHttpContext(), Mock.Of<ITempDataProvider>()) };
        string Kind(Action<Controller, string, bool> add, bool positionFixed = false)
        {
            add(controller, "Saved", positionFixed);
            return $"{controller.TempData["NotificationMessage"]} {controller.TempData["NotificationType"]} {controller.TempData["NotificationPositionFixed"]}";
        }

        // Error is stored as "danger" and info as "primary". positionFixed is stored exactly as
        // passed.
        Assert.Equal("Saved danger False", Kind(NotificationUtils.AddErrorMessage));
        Assert.Equal("Saved success True", Kind(NotificationUtils.AddSuccessMessage, true));
        Assert.Equal("Saved primary False", Kind(NotificationUtils.AddInfoMessage));
        Assert.Equal("Saved warning False", Kind(NotificationUtils.AddWarningMessage));
    }
}
