namespace Argo.Devices.SmartOn
{
    public class Map
    {
        public class BD
        {
            public int Ind;
            public byte Type_Per, CountByPer, LenRec, LenHead;
            public ushort CountAll;
            public uint Adr;
            public string BString;
        }
    }
}
