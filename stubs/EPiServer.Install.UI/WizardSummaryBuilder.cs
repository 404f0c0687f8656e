// Stand-in for the installer framework's summary: the items of a wizard's WizardSummaryItem
// properties and of its WizardSummaryExtension helpers, described by their resources (the id
// itself where a class names none), masked (MaskInput) or left out when empty (HideIfEmpty).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace EPiServer.Install.UI
{
    public class WizardSummaryItem
    {
        public string Category { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }

    public static class WizardSummaryBuilder
    {
        public static string GetTitle(object wizard)
        {
            WizardSummaryAttribute summary = wizard.GetType().GetCustomAttribute<WizardSummaryAttribute>();
            return summary == null ? null : Text(summary.ResourcesClass, summary.TitleResourceId);
        }

        public static IList<WizardSummaryItem> GetItems(object wizard)
        {
            List<WizardSummaryItem> items = new List<WizardSummaryItem>();
            AddItems(items, wizard);
            foreach (PropertyInfo property in wizard.GetType().GetProperties().Where(p => p.IsDefined(typeof(WizardSummaryExtensionAttribute))))
            {
                object extension = property.GetValue(wizard);
                if (extension != null)
                    AddItems(items, extension);
            }
            return items;
        }

        private static void AddItems(List<WizardSummaryItem> items, object source)
        {
            WizardSummaryAttribute summary = source.GetType().GetCustomAttribute<WizardSummaryAttribute>();
            System.Type resources = summary == null ? null : summary.ResourcesClass;
            foreach (PropertyInfo property in source.GetType().GetProperties())
            {
                WizardSummaryItemAttribute item = property.GetCustomAttribute<WizardSummaryItemAttribute>();
                if (item == null)
                    continue;
                string value = Format(property.GetValue(source));
                if (item.HideIfEmpty && string.IsNullOrEmpty(value))
                    continue;
                if (item.MaskInput)
                    value = new string('*', (value ?? string.Empty).Length);
                items.Add(new WizardSummaryItem
                {
                    Category = Text(resources, item.CategoryResourceId),
                    Description = Text(resources, item.DescriptionResourceId),
                    Value = value
                });
            }
        }

        private static string Format(object value)
        {
            IEnumerable list = value as IEnumerable;
            if (list != null && !(value is string))
                return string.Join(", ", list.Cast<object>());
            return value == null ? null : value.ToString();
        }

        private static string Text(System.Type resources, string id)
        {
            if (resources == null || id == null)
                return id;
            return new ResourceManager(resources).GetString(id) ?? id;
        }
    }
}
