/*
 * Defines an attribute that stores a text description and can be placed only on fields, such as
 * enum members.
 */
namespace Lanlefen.Utils
{
    using System;

    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDescriptionAttribute : Attribute
    {
        #region Construction and Destruction

        public EnumDescriptionAttribute(string description)
        {
            Description = description;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Set by the constructor but also publicly writable.
        /// </summary>
        public string Description { get; set; }

        #endregion
    }
}
