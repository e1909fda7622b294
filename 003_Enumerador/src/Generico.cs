/*
 * Reads enum metadata by reflection. GenericEnum<T>, with T an enum, walks the public static
 * fields of T, which are its members, and reads their DescriptionAttribute, MascaraAttribute or
 * TabelaAttribute. From these it builds ID and name lists, turns a stored value into its
 * description or mask, or finds a member or attribute by a TabelaAttribute value. The non-generic
 * GenericEnum does the description lookup for a Type known only at run time and builds a timestamp
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Enumerador.Attributes;

namespace Enumerador
{
    public class GenericEnum<T>
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public object Value { get; set; }

        public string Conteudo { get; set; }

        public string Auxiliar { get; set; }

        public static GenericEnum<T>[] EnumList(bool todos = false)
        {
            var listas = new List<GenericEnum<T>>();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                System.ComponentModel.DescriptionAttribute[] attributes =
                    (System.ComponentModel.DescriptionAttribute[])field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                Type valueType = System.Enum.GetUnderlyingType(typeof(T));
                // For a static field, GetValue ignores its argument, so passing field still
                // returns the member's value.
                var classe = new GenericEnum<T>
                {
                    Name = attributes[0].Description,
                    Value = Convert.ChangeType(field.GetValue(field), valueType),
                };
                classe.ID = Convert.ToInt32(classe.Value);
                listas.Add(classe);
            }

            if (todos)
            {
                var classe = new GenericEnum<T>
                {
                    Name = "(Todos)",
                    Value = -1,
                    ID = -1
                };
                listas.Add(classe);
            }

            return listas.ToArray();
        }

        public static object EnumListComboBoxObject() => EnumList().OrderBy(o => o.Name).Select(s => new { ID = s.ID, Nome = s.Name });

        public static object EnumListComboBoxObject(List<int> ids) => EnumList().Where(w => ids.Contains(w.ID)).OrderBy(o => o.Name).Select(s => new { ID = s.ID, Nome = s.Name });

        public static object EnumListComboBoxObjectOrderById() => EnumList().OrderBy(o => o.ID).Select(s => new { ID = s.ID, Nome = s.Name });

        /// <summary>
        /// Nome reads as "ID - description", e.g. "1 - Encerrada" for PedidoSituacao, while sorting
        /// still uses the description alone.
        /// </summary>
        public static object EnumListComboBoxObjectComIDNome() => EnumList().OrderBy(o => o.Name).Select(s => new { ID = s.ID, Nome = s.ID + " - " + s.Name });

        /// <summary>
        /// The first custom attribute of each member is cast to TabelaAttribute, so every member
        /// must return one first; Value holds the string Codigo and ID stays 0.
        /// </summary>
        public static GenericEnum<T>[] EnumListAttribute()
        {
            var listas = new List<GenericEnum<T>>();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                var attributes = field.GetCustomAttributes(true);
                var tabelaAttribute = (TabelaAttribute)attributes[0];

                listas.Add(new GenericEnum<T>
                {
                    Name = tabelaAttribute.Descricao,
                    Value = tabelaAttribute.Codigo,
                    Auxiliar = tabelaAttribute.Auxiliar,
                    Conteudo = tabelaAttribute.Conteudo
                });
            }

            return listas.ToArray();
        }

        /// <summary>
        /// Throws InvalidOperationException when T is not an enum, and ArgumentException when no
        /// member's Auxiliar equals auxiliar. The comparison is ordinal and case-sensitive, and the
        /// first matching field returned wins.
        /// </summary>
        public static T GetValueFromTabelaAttributeByAuxiliar(string auxiliar)
        {
            Type type = typeof(T);

            if (!type.IsEnum)
                throw new InvalidOperationException();

            // GetFields without flags also returns the enum's instance value__ field; it has no
            // TabelaAttribute, so the type test skips it.
            foreach (var field in type.GetFields())
                if (Attribute.GetCustomAttribute(field, typeof(TabelaAttribute)) is TabelaAttribute attribute)
                    if (attribute.Auxiliar == auxiliar)
                        return (T)field.GetValue(null);

            throw new ArgumentException("Não encontrado.", "TabelaAttribute");
        }

        /// <summary>
        /// The (int) unbox works only when T is backed by int, and other underlying types throw
        /// InvalidCastException. An empty string comes back when no member has the value pValue.
        /// </summary>
        public static string GetDescription(int pValue)
        {
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                System.ComponentModel.DescriptionAttribute[] attributes =
                    (System.ComponentModel.DescriptionAttribute[])field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                int val = (int)field.GetValue(field);
                if (val == pValue)
                {
                    return attributes[0].Description;
                }
            }
            return "";
        }

        /// <summary>
        /// A null pValue, or one that no member matches, yields valorDefault, or an empty string
        /// when that is null or empty. Each member is converted to pValue's runtime type before
        /// Equals, so int 3 or long 3 both match PedidoSituacao.Estornada.
        /// </summary>
        public static string GetDescription(object pValue, string valorDefault = "")
        {
            if (pValue == null)
            {
                if (!string.IsNullOrEmpty(valorDefault))
                    return valorDefault;
                else
                    return string.Empty;
            }
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                System.ComponentModel.DescriptionAttribute[] attributes =
                    (System.ComponentModel.DescriptionAttribute[])field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                object val = Convert.ChangeType(field.GetValue(field), pValue.GetType());
                if (val.Equals(pValue))
                {
                    return attributes[0].Description;
                }
            }

            if (!string.IsNullOrEmpty(valorDefault))
                return valorDefault;
            else
                return string.Empty;
        }
        /// <summary>
        /// pValue must be non-null, because its runtime type drives the conversion; an empty string
        /// comes back when no mask is returned.
        /// </summary>
        public static string GetMascara(object pValue)
        {
            var vFieldInfos = typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (FieldInfo field in vFieldInfos)
            {
                MascaraAttribute[] attributes =
                    (MascaraAttribute[])field.GetCustomAttributes(typeof(MascaraAttribute), false);
                if (attributes?.Length == 0)
                {
                    break;
                }
                object val = Convert.ChangeType(field.GetValue(field), pValue.GetType());
                if (val.Equals(pValue))
                {
                    return attributes[0].Mascara;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the attribute of the member equal to pValue after conversion to pValue's type,
        /// or null when none matches. pValue must be non-null, and a matching member without a
        /// TabelaAttribute throws on attributes[0].
        /// </summary>
        public static TabelaAttribute GetTabelaAttribute(object pValue)
        {
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                TabelaAttribute[] attributes =
                   (TabelaAttribute[])field.GetCustomAttributes(typeof(TabelaAttribute), false);
                object val = Convert.ChangeType(field.GetValue(field), pValue.GetType());
                if (val.Equals(pValue))
                {
                    return attributes[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Only the first custom attribute of each member is tested, and members whose first
        /// attribute is of another type are skipped. Returns the first match by Auxiliar, or null.
        /// </summary>
        public static TabelaAttribute GetTabelaAttributeByAuxiliar(string pValue)
        {
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                var attributes = field.GetCustomAttributes(true);
                if (attributes[0] is TabelaAttribute)
                {
                    var tabelaAttribute = (TabelaAttribute)attributes[0];
                    if (tabelaAttribute.Auxiliar == pValue)
                        return tabelaAttribute;
                }
            }
            return null;
        }

        /// <summary>
        /// This keeps scanning after a match, so with duplicate values the last member wins. With
        /// no match it returns an empty TabelaAttribute with all properties null, rather than null.
        /// </summary>
        public static TabelaAttribute GetTabelaAttributeByField(TabelaField pTabelaField, string pValue)
        {
            TabelaAttribute retorno = new TabelaAttribute();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                var attributes = field.GetCustomAttributes(true);
                if (attributes[0] is TabelaAttribute)
                {
                    var tabelaAttribute = (TabelaAttribute)attributes[0];
                    switch (pTabelaField)
                    {
                        case TabelaField.Auxiliar:
                            if (tabelaAttribute.Auxiliar == pValue)
                                retorno = tabelaAttribute;
                            break;
                        case TabelaField.Descricao:
                            if (tabelaAttribute.Descricao == pValue)
                                retorno = tabelaAttribute;
                            break;
                        case TabelaField.Codigo:
                            if (tabelaAttribute.Codigo == pValue)
                                retorno = tabelaAttribute;
                            break;
                        case TabelaField.Conteudo:
                            if (tabelaAttribute.Conteudo == pValue)
                                retorno = tabelaAttribute;
                            break;
                        default:
                            break;
                    }
                }
            }
            return retorno;
        }
    }


    public class GenericEnum
    {
        public const long EscolaPadraoID = 1;
        /// <summary>
        /// Joins day, month, year, hour, minute and millisecond without zero padding or separators,
        /// so the length varies and seconds are left out; each part reads DateTime.Now separately.
        /// </summary>
        public static string GetDocumento()
        {
            return DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Millisecond.ToString();
        }

        /// <summary>
        /// Does the same lookup as GenericEnum&lt;T&gt;.GetDescription(int) for a Type known only
        /// at run time: enumType must be int-backed, the matching member must carry a
        /// DescriptionAttribute, and no match yields an empty string.
        /// </summary>
        public static string GetEnumDescription(Type enumType, int value)
        {
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                System.ComponentModel.DescriptionAttribute[] attributes =
                    (System.ComponentModel.DescriptionAttribute[])field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                int val = (int)field.GetValue(field);
                if (val == value)
                {
                    return attributes[0].Description;
                }
            }
            return "";
        }
    }

    /// <summary>
    /// A plain ID and name pair with no behavior.
    /// </summary>
    public class GenericEnumClass
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
