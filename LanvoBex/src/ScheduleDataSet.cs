/*
 * Builds one DataSet with a fixed set of empty tables, each created in the constructor with named,
 * typed columns and added to Tables. Most tables are also kept in getter-only properties, so
 * callers reach them without looking them up by name. Every table except Frames is a generic Table
 * built from alternating name and type arguments, and its rows are plain DataRow objects read by
 * column name or index. Frames has its own row class, so LINQ queries can read Sect and Ind as
 * typed values. BDView and CurVal have no property and are reached through Tables by name. The
 * constructor adds no rows.
 */
using System;
using System.Data;

namespace LanvoBex
{
    /// <summary>
    /// Данные конфигурации, которые форма держит в таблицах: тарифное расписание (блок A),
    /// расписание дискретного выхода (блок B), базы и журналы (блок E), фреймы рассылки (блок F),
    /// календари DLMS (блок G), распределение памяти и таблицы для показа прочитанных значений.
    /// Типы столбцов - те, к которым код приводит значения ((byte)dr["M"], (ushort)dr["MM"], (bool)...).
    /// </summary>
    public class ScheduleDataSet : DataSet
    {
        /// <summary>
        /// The properties have only getters, so they can be assigned here and nowhere else; each
        /// table and its column set is fixed once the DataSet is built.
        /// </summary>
        public ScheduleDataSet()
        {
            DataSetName = "ScheduleDataSet";
            // BD, Jurnals and Jurnals2 keep addresses in long columns and counts and lengths in
            // int columns; the A3..A6 flags are bool, so reads must unbox them with a bool cast.
            Tables.Add(BD = new Table("BD",
                "Ind", typeof(int), "Type_Per", typeof(int), "CountByPer", typeof(int), "CountAll", typeof(int),
                "LenRec", typeof(int), "LenHead", typeof(int), "A3", typeof(bool), "A4", typeof(bool), "A5", typeof(bool),
                "A6", typeof(bool), "Adr", typeof(long), "BString", typeof(string), "Type_BD", typeof(int)));
            Tables.Add(Jurnals = new Table("Jurnals",
                "Ind", typeof(int), "BS1", typeof(string), "Adr", typeof(long), "BS2", typeof(string), "RecCount", typeof(int)));
            Tables.Add(Jurnals2 = new Table("Jurnals2",
                "Ind", typeof(int), "Adr", typeof(long), "LenRec", typeof(int), "TypeEvent", typeof(int), "RecCount", typeof(int)));
            // Only this table has its own row class, so rows from Frames.NewRow() are FramesRow
            // objects.
            Tables.Add(Frames = new FramesDataTable());
            // A cell keeps its column's type, so an int stored in M or D is converted to byte on
            // assignment, and a read such as (byte)dr["M"] unboxes correctly; a value outside
            // 0..255 fails when it is stored.
            Tables.Add(Sesons = new Table("Sesons", "M", typeof(byte), "D", typeof(byte)));
            Tables.Add(Holiday = new Table("Holiday", "M", typeof(byte), "D", typeof(byte)));
            Tables.Add(SpecialDay = new Table("SpecialDay", "M", typeof(byte), "D", typeof(byte), "TypeDay", typeof(byte)));
            Tables.Add(Tariffing = new Table("Tariffing",
                "Seson", typeof(byte), "TypeDay", typeof(byte), "HH", typeof(byte), "MM", typeof(byte), "Tarif", typeof(byte)));
            // Seson and TypeDay are int here but byte in Tariffing, so each table needs its own
            // cast when the same value is read back.
            Tables.Add(SesDays = new Table("SesDays", "Seson", typeof(int), "TypeDay", typeof(int), "Days", typeof(string)));
            Tables.Add(DayArray = new Table("DayArray", "Days", typeof(string), "Tar_count", typeof(byte)));
            // HH and MM are ushort here and in DOUTToday, unlike the byte columns of Tariffing, so
            // reads must unbox them with a ushort cast.
            Tables.Add(DOUT = new Table("DOUT", "IndDay", typeof(ushort), "HH", typeof(ushort), "MM", typeof(ushort),
                "OnOff_IO1", typeof(bool), "OnOff_IO2", typeof(bool), "OnOff_Rel", typeof(bool)));
            Tables.Add(DOUTToday = new Table("DOUTToday", "HH", typeof(ushort), "MM", typeof(ushort),
                "OnOff_IO1", typeof(bool), "OnOff_IO2", typeof(bool), "OnOff_Rel", typeof(bool)));
            Tables.Add(Obj_In_Mem = new Table("Obj_In_Mem",
                "Id", typeof(int), "Adr_Beg", typeof(long), "ObjVol", typeof(int), "ObjType", typeof(int), "ObjInd", typeof(int),
                "Name_Obj", typeof(string), "CRC", typeof(string), "Cod", typeof(string), "Adr_F", typeof(long),
                "Vol_F", typeof(int), "IsRight", typeof(bool)));
            // Порядок столбцов важен: код обращается к ним по номеру (0 - TimeStart ... 4 - TypeCal).
            Tables.Add(Days = new Table("Days", "TimeStart", typeof(string), "Script", typeof(string),
                "Selector", typeof(string), "DayId", typeof(string), "TypeCal", typeof(string)));
            // No property holds this table or CurVal; they are found only through Tables["BDView"]
            // and Tables["CurVal"].
            Tables.Add(new Table("BDView", "Ind_Rec", typeof(int), "Ind_Par", typeof(int), "Name", typeof(string),
                "Val", typeof(string), "EI", typeof(string), "HexVal", typeof(string)));
            Tables.Add(new Table("CurVal", "Name", typeof(string), "Val", typeof(string), "EI", typeof(string)));
        }

        public Table BD { get; }
        public Table Jurnals { get; }
        public Table Jurnals2 { get; }
        public FramesDataTable Frames { get; }
        public Table Sesons { get; }
        public Table Holiday { get; }
        public Table SpecialDay { get; }
        public Table Tariffing { get; }
        public Table SesDays { get; }
        public Table DayArray { get; }
        public Table DOUT { get; }
        public Table DOUTToday { get; }
        public Table Obj_In_Mem { get; }
        public Table Days { get; }

        /// <summary>Таблица со столбцами "имя, тип, имя, тип..."; строки - DataRow.</summary>
        public class Table : TypedTableBase<DataRow>
        {
            public Table(string name, params object[] columns)
            {
                TableName = name;
                // Reads the arguments two at a time, with a name at each even position and its
                // Type right after it. An odd count throws IndexOutOfRangeException on the last
                // name, and a swapped pair throws InvalidCastException, so a bad list fails as
                // soon as the DataSet is built.
                for (int i = 0; i < columns.Length; i += 2) Columns.Add((string)columns[i], (Type)columns[i + 1]);
            }

            /// <summary>
            /// Count and the indexer go straight to Rows, so an index outside 0..Count-1 throws,
            /// and deleted rows are still counted until AcceptChanges.
            /// </summary>
            public int Count => Rows.Count;
            public DataRow this[int index] => Rows[index];

            /// <summary>
            /// DataTable.Clone and Copy call this and then copy the columns themselves, so passing
            /// only the name is enough; the override keeps a clone of type Table.
            /// </summary>
            protected override DataTable CreateInstance() => new Table(TableName);
        }

        /// <summary>Фреймы рассылки; строки типизированы (Sect, Ind), их читает LINQ.</summary>
        public class FramesDataTable : TypedTableBase<FramesRow>
        {
            public FramesDataTable()
            {
                TableName = "Frames";
                Columns.Add("Id", typeof(int));
                Columns.Add("Sect", typeof(string));
                Columns.Add("Ind", typeof(byte));
                Columns.Add("TimeOut", typeof(ushort));
                Columns.Add("Pause", typeof(ushort));
                Columns.Add("Trycount", typeof(byte));
                Columns.Add("Endlim", typeof(byte));
                Columns.Add("Nframe", typeof(byte));
                Columns.Add("LenRX", typeof(byte));
                Columns.Add("LenTX", typeof(byte));
                Columns.Add("RX", typeof(string));
                Columns.Add("TX", typeof(string));
                Columns.Add("B_On", typeof(bool));
                Columns.Add("B_1", typeof(bool));
                Columns.Add("B_Last", typeof(bool));
                Columns.Add("PowerKey1", typeof(ushort));
                Columns.Add("PowerKey2", typeof(ushort));
                Columns.Add("ICO_LastFrameVar", typeof(bool));
            }

            public int Count => Rows.Count;

            /// <summary>
            /// Both overrides are needed so that NewRow returns FramesRow. The typed enumeration of
            /// TypedTableBase&lt;FramesRow&gt; casts every row to that type and would fail on plain
            /// DataRow objects.
            /// </summary>
            protected override Type GetRowType() => typeof(FramesRow);
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new FramesRow(builder);
            protected override DataTable CreateInstance() => new FramesDataTable();
        }

        public class FramesRow : DataRow
        {
            internal FramesRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// A cell that was never set holds DBNull, so reading Sect or Ind of that row throws
            /// InvalidCastException.
            /// </summary>
            public string Sect => (string)this["Sect"];
            public byte Ind => (byte)this["Ind"];
        }
    }
}
