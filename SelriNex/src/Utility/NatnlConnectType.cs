namespace SelriNex.Utility
{
    /// <summary>The tunnel types natnl_tnl_event.tnl_type reports.</summary>
    public enum NatnlConnectType
    {
        NATNL_CONNECT_TYPE_TCP = 1,
        NATNL_CONNECT_TYPE_TURN = 2,
        NATNL_CONNECT_TYPE_UDP = 3
    }
}
