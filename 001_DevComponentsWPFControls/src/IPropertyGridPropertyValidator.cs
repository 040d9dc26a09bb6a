using System.Linq;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Validate returns string.Empty for a valid property; any other string is the error message
    /// shown by the grid.
    /// </summary>
    public interface IPropertyGridPropertyValidator
    {
        /// <summary>
        /// Validates the property for the associate property
        /// </summary>
        /// <param name="property">Specifies property being validated.</param>
        /// <returns>Value returned by function is the validation message for error. If property is valid string.Empty should be returned from function. When
        /// property is invalid just validation message should be returned. Prefix of validation will be added from the property grid and is usually
        /// in form of </returns>
        string Validate(PropertyGridProperty property);
    }
}
