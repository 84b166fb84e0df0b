namespace JalnoTo.Helpers
{
    /// <summary>
    /// Province seed row; NameCcaa names its region, whose stored ID is looked up when seeding.
    /// </summary>
    public class Province
    {
        public string Name { get; set; }
        public string NameCcaa { get; set; }
        public string Area { get; set; }

        public Province(string name, string nameCcaa, string area)
        {
            Name = name;
            NameCcaa = nameCcaa;
            Area = area;
        }
    }
}
