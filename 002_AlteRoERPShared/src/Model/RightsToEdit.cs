/*
 * Rights editing data. Each category groups RightToEdit entries, and each entry pairs a fixed
 * title with an AccessRights value and a checked state that can be changed.
 */
using static AlteRo.ERP.Shared.Enums;
using System.Collections.Generic;

namespace AlteRo.ERP.Shared.Model
{
    public class RightCategoryToEdit
    {
        public string CategoryName { get; set; }
        public List<RightToEdit> Rights { get; set; }
        /// <summary>
        /// Keeps the given list reference itself, so later changes to that list show here; null is
        /// not rejected.
        /// </summary>
        public RightCategoryToEdit(string categoryName, List<RightToEdit> rights)
        {
            this.CategoryName = categoryName;
            this.Rights = rights;
        }
    }

    public class RightToEdit
    {
        public RightToEdit(string title, AccessRights rightValue, bool isChecked)
        {
            this.Title = title;
            this.RightValue = rightValue;
            this.IsChecked = isChecked;
        }
        /// <summary>
        /// Title can be set only by the constructor, while RightValue and IsChecked stay publicly
        /// settable.
        /// </summary>
        public string Title { get; private set; }
        public AccessRights RightValue { get; set; }
        public bool IsChecked { get; set; }
    }
}
