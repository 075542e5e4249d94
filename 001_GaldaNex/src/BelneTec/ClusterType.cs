namespace BelneTec
{
    /// <summary>
    /// Old names of the cluster kinds, read against a cluster's DataSetType: a cluster of stands
    /// (InfoStand, formerly Standard) is the only kind they tell apart.
    /// </summary>
    public static class ClusterType
    {
        public const DataSetType InfoStand = DataSetType.InfoStand;
        public const DataSetType Standard = DataSetType.InfoStand;
    }
}
