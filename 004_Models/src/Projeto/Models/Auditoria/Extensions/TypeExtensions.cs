using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Projeto.Models.Auditoria.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The SkipTracking attribute of the named public property of the type, which tells the audit
        /// how to write its value; null when the property doesn't exist or carries none.
        /// </summary>
        public static SkipTrackingAttribute GetTrackingProperty(this Type type, string propertyName)
        {
            var propriedade = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            return propriedade == null ? null : propriedade.GetCustomAttribute<SkipTrackingAttribute>(true);
        }
    }
}
