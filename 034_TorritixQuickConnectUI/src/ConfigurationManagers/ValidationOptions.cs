/*
 * Flag values combine bitwise; for example, ValidateDN | ValidateAnchor is 9, and None is 0.
 */
using System;

namespace Torritix.QuickConnect.UI.ConfigurationManagers
{
    [Flags]
    public enum ValidationOptions
    {
        None = 0,
        ValidateDN = 1,
        ValidateRules = 2,
        ValidateObjectType = 4,
        ValidateAnchor = 8
    }
}
