/*
 * Save record for antivirus settings and reports. data gives the default, with safePayments on and
 * an empty report list, and is kept out of JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public struct AntivirusData : IDefaultData
{
    public bool safePayments;
    public List<Report> reports;

    [JsonIgnore]
    public object data => new AntivirusData() { safePayments = true, reports = new() };

    public struct Report
    {
        public int typename;
        public string name;
        public DayCycle.Data data;
    }
}
