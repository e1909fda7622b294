// Stand-in for the EF6 provider manifest of EntityFramework6.Npgsql (not served by the registry):
// the PostgreSQL store types that EF6 maps the model's CLR types to, plus the SQL Server type names
// that models may name in [Column(TypeName = ...)], each written in DDL as its PostgreSQL type.
// Limit: DateTimeOffset columns are created and written, but Npgsql 4.1 reads timestamptz back as
// DateTime, which EF will not set on a DateTimeOffset property (the project's model has none).
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Npgsql
{
    public class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        // store type name, EDM kind, type written in DDL, facets ("len", "prec", "dec")
        internal static readonly string[][] Types =
        {
            new[] { "bool", "Boolean", "boolean", "" }, new[] { "bit", "Boolean", "boolean", "" },
            new[] { "tinyint", "Byte", "smallint", "" },
            new[] { "int2", "Int16", "smallint", "" }, new[] { "smallint", "Int16", "smallint", "" },
            new[] { "int4", "Int32", "integer", "" }, new[] { "int", "Int32", "integer", "" },
            new[] { "int8", "Int64", "bigint", "" }, new[] { "bigint", "Int64", "bigint", "" },
            new[] { "numeric", "Decimal", "numeric", "dec" }, new[] { "decimal", "Decimal", "numeric", "dec" },
            new[] { "money", "Decimal", "numeric(19,4)", "" }, new[] { "smallmoney", "Decimal", "numeric(10,4)", "" },
            new[] { "float4", "Single", "real", "" }, new[] { "real", "Single", "real", "" },
            new[] { "float8", "Double", "double precision", "" }, new[] { "float", "Double", "double precision", "" },
            new[] { "varchar", "String", "varchar", "len" }, new[] { "nvarchar", "String", "varchar", "len" },
            new[] { "bpchar", "String", "char", "fixlen" }, new[] { "char", "String", "char", "fixlen" }, new[] { "nchar", "String", "char", "fixlen" },
            new[] { "text", "String", "text", "" }, new[] { "ntext", "String", "text", "" },
            new[] { "timestamp", "DateTime", "timestamp", "prec" }, new[] { "datetime", "DateTime", "timestamp(3)", "" },
            new[] { "datetime2", "DateTime", "timestamp", "prec" }, new[] { "smalldatetime", "DateTime", "timestamp(0)", "" },
            new[] { "date", "DateTime", "date", "" },
            new[] { "time", "Time", "time", "prec" },
            new[] { "timestamptz", "DateTimeOffset", "timestamptz", "prec" }, new[] { "datetimeoffset", "DateTimeOffset", "timestamptz", "prec" },
            new[] { "uuid", "Guid", "uuid", "" }, new[] { "uniqueidentifier", "Guid", "uuid", "" },
            new[] { "bytea", "Binary", "bytea", "bin" }, new[] { "varbinary", "Binary", "bytea", "bin" }, new[] { "image", "Binary", "bytea", "bin" },
        };

        public NpgsqlProviderManifest(string token) : base(ManifestXml(token)) { Token = token; }

        public string Token { get; }

        public override string NamespaceName => "Npgsql";

        static XmlReader ManifestXml(string token)
        {
            var sb = new StringBuilder();
            sb.Append("<ProviderManifest Namespace=\"Npgsql\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>");
            foreach (var t in Types)
            {
                sb.Append("<Type Name=\"").Append(t[0]).Append("\" PrimitiveTypeKind=\"").Append(t[1]).Append("\"><FacetDescriptions>");
                switch (t[3])
                {
                    case "len":
                        sb.Append("<MaxLength Minimum=\"1\" Maximum=\"10485760\" DefaultValue=\"4000\" Constant=\"false\" />")
                          .Append("<Unicode DefaultValue=\"true\" Constant=\"true\" /><FixedLength DefaultValue=\"false\" Constant=\"true\" />");
                        break;
                    case "fixlen":
                        sb.Append("<MaxLength Minimum=\"1\" Maximum=\"10485760\" DefaultValue=\"1\" Constant=\"false\" />")
                          .Append("<Unicode DefaultValue=\"true\" Constant=\"true\" /><FixedLength DefaultValue=\"true\" Constant=\"true\" />");
                        break;
                    case "bin":
                        sb.Append("<MaxLength Minimum=\"1\" Maximum=\"2147483647\" DefaultValue=\"2147483647\" Constant=\"false\" /><FixedLength DefaultValue=\"false\" Constant=\"true\" />");
                        break;
                    case "dec":
                        sb.Append("<Precision Minimum=\"1\" Maximum=\"1000\" DefaultValue=\"18\" Constant=\"false\" /><Scale Minimum=\"0\" Maximum=\"1000\" DefaultValue=\"2\" Constant=\"false\" />");
                        break;
                    case "prec":
                        sb.Append("<Precision Minimum=\"0\" Maximum=\"6\" DefaultValue=\"6\" Constant=\"false\" />");
                        break;
                }
                if (t[0] == "text" || t[0] == "ntext")
                    sb.Append("<MaxLength DefaultValue=\"1073741823\" Constant=\"true\" /><Unicode DefaultValue=\"true\" Constant=\"true\" /><FixedLength DefaultValue=\"false\" Constant=\"true\" />");
                if (t[1] == "DateTime" && t[3] == "")
                    sb.Append("<Precision DefaultValue=\"").Append(t[0] == "datetime" ? 3 : 0).Append("\" Constant=\"true\" />");
                if (t[1] == "Decimal" && t[3] == "")
                    sb.Append(t[0] == "money" ? "<Precision DefaultValue=\"19\" Constant=\"true\" /><Scale DefaultValue=\"4\" Constant=\"true\" />"
                                              : "<Precision DefaultValue=\"10\" Constant=\"true\" /><Scale DefaultValue=\"4\" Constant=\"true\" />");
                sb.Append("</FacetDescriptions></Type>");
            }
            sb.Append("</Types></ProviderManifest>");
            return XmlReader.Create(new StringReader(sb.ToString()));
        }

        /// <summary>
        /// Every information type throws here. The EntityFramework6.Npgsql manifest returns its
        /// store schema definition and mapping for those information types.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            // Only Code First runs on this provider: no store schema model for database-first tools.
            throw new ProviderIncompatibleException("The Npgsql stand-in provider gives no " + informationType + ".");
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name.ToLowerInvariant();
            var edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (edm.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String:
                    bool fixedLen = name == "bpchar" || name == "char" || name == "nchar";
                    var len = Facet(storeType, "MaxLength");
                    return len == null || name == "text" || name == "ntext"
                        ? TypeUsage.CreateStringTypeUsage(edm, true, fixedLen)
                        : TypeUsage.CreateStringTypeUsage(edm, true, fixedLen, Convert.ToInt32(len));
                case PrimitiveTypeKind.Binary:
                    var blen = Facet(storeType, "MaxLength");
                    return blen == null ? TypeUsage.CreateBinaryTypeUsage(edm, false) : TypeUsage.CreateBinaryTypeUsage(edm, false, Convert.ToInt32(blen));
                case PrimitiveTypeKind.Decimal:
                    var p = Facet(storeType, "Precision"); var s = Facet(storeType, "Scale");
                    return p == null ? TypeUsage.CreateDecimalTypeUsage(edm) : TypeUsage.CreateDecimalTypeUsage(edm, Convert.ToByte(p), Convert.ToByte(s ?? 0));
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDateTimeTypeUsage(edm, Precision(storeType));
                case PrimitiveTypeKind.DateTimeOffset:
                    return TypeUsage.CreateDateTimeOffsetTypeUsage(edm, Precision(storeType));
                case PrimitiveTypeKind.Time:
                    return TypeUsage.CreateTimeTypeUsage(edm, Precision(storeType));
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            var len = Facet(edmType, "MaxLength");
            bool fixedLen = Facet(edmType, "FixedLength") is bool f && f;
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    if (len == null) return TypeUsage.CreateStringTypeUsage(Store("text"), true, false);
                    return TypeUsage.CreateStringTypeUsage(Store(fixedLen ? "bpchar" : "varchar"), true, fixedLen, Convert.ToInt32(len));
                case PrimitiveTypeKind.Binary:
                    return TypeUsage.CreateBinaryTypeUsage(Store("bytea"), false);
                case PrimitiveTypeKind.Decimal:
                    var p = Facet(edmType, "Precision"); var s = Facet(edmType, "Scale");
                    return TypeUsage.CreateDecimalTypeUsage(Store("numeric"), Convert.ToByte(p ?? (byte)18), Convert.ToByte(s ?? (byte)2));
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDateTimeTypeUsage(Store("timestamp"), Precision(edmType));
                case PrimitiveTypeKind.DateTimeOffset:
                    return TypeUsage.CreateDateTimeOffsetTypeUsage(Store("timestamptz"), Precision(edmType));
                case PrimitiveTypeKind.Time:
                    return TypeUsage.CreateTimeTypeUsage(Store("time"), Precision(edmType));
                default:
                    var name = StoreName(kind);
                    if (name == null) throw new ProviderIncompatibleException("PostgreSQL has no type for " + kind + ".");
                    return TypeUsage.CreateDefaultTypeUsage(Store(name));
            }
        }

        internal static string StoreName(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Byte: return "tinyint";
                case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.String: return "text";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                case PrimitiveTypeKind.Time: return "time";
                case PrimitiveTypeKind.Binary: return "bytea";
                default: return null;
            }
        }

        PrimitiveType Store(string name) => StoreTypeNameToStorePrimitiveType[name];

        static byte? Precision(TypeUsage t) => Facet(t, "Precision") is byte b ? b : (byte?)null;

        internal static object Facet(TypeUsage t, string name)
        {
            return t.Facets.TryGetValue(name, false, out var f) && f.Value != null && !f.IsUnbounded ? f.Value : null;
        }

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '\\';
            return true;
        }

        public override string EscapeLikeArgument(string argument)
        {
            return argument.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }

        public override bool SupportsInExpression() => true;
    }
}
