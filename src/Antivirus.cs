/*
 * Models a phone antivirus subscription. One of three fixed licenses is bought by card, its
 * remaining days drop on each day tick, and a new random list of virus names is built on Awake and
 * after every tick. Opt-in serialization saves only lic, so viruses is rebuilt rather than
 * restored.
 */
using Club.Saves;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class Antivirus : MonoBehaviour, IDay, ISaveable
{
    /// <summary>
    /// BuyLicense takes an index into this array. The last entry casts uint.MaxValue, so every
    /// Services flag is set.
    /// </summary>
    public static readonly License[] licenses = new License[]
    {
        new License(Services.FireWall | Services.SystemSecurity | Services.SafePayments, 15, 235, 30),
        new License(Services.AntiBanner | Services.FireWall | Services.SystemSecurity | Services.WebProtection | Services.SafePayments, 50, 236, 30),
        new License((Services)uint.MaxValue, 160, 237, 30),
    };

    public Antivirus.License currentLic => lic;

    [JsonProperty]
    License lic;

    OSInterface os;

    Save.Saver m_saver;
    public Save.Saver saver => m_saver;

    public string[] viruses; //12-16 

    public enum Services : uint
    {
        AntiPhishing = 1 << 0,
        AntiBanner = 1 << 1,
        FireWall = 1 << 2,
        SystemSecurity = 1 << 3,
        WebProtection = 1 << 4,
        SafePayments = 1 << 5,
        AutoCheck = 1 << 6
    }

    public struct License
    {
        public int remainDays;
        public Services services;
        public int price;
        public int name;
        public bool active => remainDays > 0;

        public License(Services availabServices, int price, int name, int days)
        {
            this.services = availabServices;
            this.price = price;
            this.name = name;
            remainDays = days;
        }
    }

    private void Awake()
    {
        m_saver = new(this);
        os = Sing<OSInterface>.get;
        Sing<DayCycle>.get.RegisterSelf(this);
        UpdateViruses();
    }

    public bool BuyLicense(int id)
    {
        if (Sing<Money>.get.CanPurchase(licenses[id].price, PayType.Card))
        {
            // Assigning the struct copies it, so later day decrements change lic and not the
            // shared table entry. An id outside 0–2 has already thrown at the check above.
            lic = licenses[id];
            Sing<PhoneWallet>.get.MakePayment(lic.price, "Antivirus");
            os.PlaySound(PhoneSounds.Payment);
            return true;
        }

        return false;
    }

    public void DayUpdate(int day)
    {
        // Runs on every tick even with no license bought, so remainDays can go below zero while
        // active stays false.
        lic.remainDays--;
        UpdateViruses();
    }

    void UpdateViruses()
    {
        var cnt = Random.Range(12, 17);
        var seps = new char[] { 'a', 'b', 'c', 'f', 'g' };
        viruses = new string[cnt];
        for (int i = 0; i < cnt; i++)
        {
            // Each name joins a sentence with id 1600–1604, a dash, a number from 118823 to 999998
            // and two results of seps.random(). Unity's integer Random.Range excludes its upper
            // bound.
            viruses[i] = Language.ReadSentence(Random.Range(1600, 1605), true) + "-" + Random.Range(118823, 999999) + seps.random() + seps.random();
        }
    }
}
