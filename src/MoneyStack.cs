using UnityEngine;

/// <summary>
/// A pile of cash lying in the world. Its MoneyGetter child hands the whole pile to the wallet and
/// the pile is gone.
/// </summary>
public class MoneyStack : MonoBehaviour, MoneyGetter.IMoneyGetter
{
    public int moneyCount;

    /// <summary>
    /// Places a copy of the Resources prefab "MoneyStack" holding count.
    /// </summary>
    public static MoneyStack CreateMoney(Vector3 position, Quaternion rotation, int count)
    {
        MoneyStack stack = Instantiate(Res<MoneyStack>.Load("MoneyStack"), position, rotation);
        stack.moneyCount = count;
        return stack;
    }

    public int GetMoney()
    {
        int val = moneyCount;
        moneyCount = 0;
        Destroy(gameObject);
        return val;
    }

    /// <summary>
    /// Position is kept relative to origin, rotation as euler angles.
    /// </summary>
    public struct SaveData
    {
        public Vector3 relatedPos;
        public Vector3 rot;
        public int moneyCount;

        public SaveData(MoneyStack stack, Vector3 origin)
        {
            relatedPos = stack.transform.position - origin;
            rot = stack.transform.eulerAngles;
            moneyCount = stack.moneyCount;
        }
    }
}
