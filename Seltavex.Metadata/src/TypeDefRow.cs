using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a row in the TypeDef table.
    /// </summary>
    public class TypeDefRow
    {
        /// <summary>
        /// The token of the current TypeDef row.
        /// </summary>
        public TypeDefToken RowToken { get; set; }

        /// <summary>
        /// 4-byte constant, a bitmask declared in <see cref="TypeAttributes" />
        /// </summary>
        public TypeAttributes Flags { get; set; }

        /// <summary>
        /// Index into the Strings-heap, giving the name of the type.
        /// </summary>
        /// <remarks>
        /// The name shall be a simple name and shall not incorporate namespace qualifications  For
        /// example, in C# the type might be specified as <code>System.IO.Stream</code>, but its
        /// <c>TypeName</c> is simply <c>Stream</c>, with the namespace information held in
        /// <see cref="TypeNamespace" />.
        /// </remarks>
        public StringToken TypeName { get; set; }

        /// <summary>
        /// Index into the String heap, giving the namespace to which the type belongs.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If enclosing classes and namespaces exist for the type, the
        /// <c>TypeNamespace</c> may be the empty string (not stored as <see langword="null" /> ) and
        /// hence indexing into the <c>Strings</c>-heap specifies an empty string.
        /// </para>
        /// </remarks>
        public StringToken TypeNamespace { get; set; }

        /// <summary>
        /// A token into a <c>TypeDef</c>, <c>TypeRef</c>, or <c>TypeSpec</c> table.
        /// </summary>
        /// <remarks>
        /// Supports the managed concept that this type extends another which is a reference to a
        /// <c>TypeDef</c> or <c>TypeRef</c>. System.Object, for example, has a null <c>Extends</c>;
        /// while System.Int32 extends a <c>TypeDef</c> with type name System.ValueType.
        /// </remarks>
        public TypeDefOrRefToken Extends { get; set; }

        /// <summary>
        /// The start of the range of <see cref="FieldRow"/>s starting from this <see cref="TypeDefToken"/>.
        /// </summary>
        public FieldToken FieldListStart { get; set; }

        /// <summary>
        /// The start of the range of <see cref="MethodDefRow"/>s starting from this <see cref="TypeDefToken"/>.
        /// </summary>
        public MethodDefToken MethodListStart { get; set; }

        /// <summary>
        /// The full name of the type, including its namespace.
        /// </summary>
        public string FullTypeName
        {
            get
            {
                // An empty namespace yields the bare name with no leading dot. Otherwise the two
                // are joined; for example, System and Int32 give System.Int32.
                if (TypeNamespace.ToString() == "")
                {
                    return TypeName.ToString();
                }
                return $"{TypeNamespace}.{TypeName}";
            }
        }

        /// <summary>
        /// Enumerates the field tokens of this type.
        /// </summary>
        /// <returns>The range of field tokens that are a part of this type row.</returns>
        public IEnumerable<FieldToken> EnumerateFields()
        {
            // A type's fields run from its own FieldListStart to one before the next TypeDef row's
            // FieldListStart. For example, starts 5 and 8 give fields 5, 6 and 7, while equal
            // starts give none.
            var nextRowToken = RowToken + 1u;
            var rowCount = RowToken.Skimmer.GetRowCount(TableIndex.TypeDef);
            FieldToken endToken;
            // Past the last TypeDef row there is no next start, so the range runs to the last
            // Field row.
            if (nextRowToken.Value > rowCount)
            {
                endToken = new FieldToken(RowToken.Skimmer, RowToken.Skimmer.GetRowCount(TableIndex.Field));
            }
            else
            {
                // Reads the next TypeDef row. When its start equals this start, the end falls
                // below FieldListStart and RangeTo yields nothing.
                endToken = nextRowToken.GetRow().FieldListStart - 1;
            }
            return FieldListStart.RangeTo(endToken);
        }
        /// <summary>
        /// Methods follow the same rule: from MethodListStart to one before the next TypeDef row's
        /// MethodListStart, or to the last MethodDef row for the final type.
        /// </summary>
        public IEnumerable<MethodDefToken> EnumerateMethods()
        {
            var nextRowToken = RowToken + 1u;
            var rowCount = RowToken.Skimmer.GetRowCount(TableIndex.TypeDef);
            MethodDefToken endToken;
            if (nextRowToken.Value > rowCount)
            {
                endToken = new MethodDefToken(RowToken.Skimmer, RowToken.Skimmer.GetRowCount(TableIndex.MethodDef));
            }
            else
            {
                endToken = nextRowToken.GetRow().MethodListStart - 1;
            }
            return MethodListStart.RangeTo(endToken);
        }
    }
}
