/*
 * Holds sixteen typed values that a caller passes once to the constructor and then reads back
 * through Item1 to Item16; nothing outside the class can change them afterwards.
 */
namespace Infra.Resource
{
    /// <summary>
    /// A row of sixteen values for the listings that are sent as JSON (more than System.Tuple holds
    /// without nesting).
    /// </summary>
    public class Tuple<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16>
    {
        /// <summary>
        /// Each argument goes to the property of the same position, so the argument order fixes
        /// which ItemN a JSON consumer sees; swapping two arguments of the same type still compiles
        /// but moves the value.
        /// </summary>
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, T13 item13, T14 item14, T15 item15, T16 item16)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
            Item5 = item5;
            Item6 = item6;
            Item7 = item7;
            Item8 = item8;
            Item9 = item9;
            Item10 = item10;
            Item11 = item11;
            Item12 = item12;
            Item13 = item13;
            Item14 = item14;
            Item15 = item15;
            Item16 = item16;
        }

        /// <summary>
        /// The private setters are written only in the constructor, so an instance keeps the values
        /// it was built with.
        /// </summary>
        public T1 Item1 { get; private set; }

        public T2 Item2 { get; private set; }

        public T3 Item3 { get; private set; }

        public T4 Item4 { get; private set; }

        public T5 Item5 { get; private set; }

        public T6 Item6 { get; private set; }

        public T7 Item7 { get; private set; }

        public T8 Item8 { get; private set; }

        public T9 Item9 { get; private set; }

        public T10 Item10 { get; private set; }

        public T11 Item11 { get; private set; }

        public T12 Item12 { get; private set; }

        public T13 Item13 { get; private set; }

        public T14 Item14 { get; private set; }

        public T15 Item15 { get; private set; }

        public T16 Item16 { get; private set; }
    }
}
