/*
 * Declares an empty, sealed, internal attribute class that carries no data or behavior.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {

    }

}
