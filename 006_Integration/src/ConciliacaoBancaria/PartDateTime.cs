/*
 * Enumerates six date and time components: day, month, year, hour, minute and second.
 */
namespace Integration.ConciliacaoBancaria {

    public enum PartDateTime {

        DAY,

        MONTH,

        YEAR,

        HOUR,

        MINUTE,

        SECOND

    }

}
