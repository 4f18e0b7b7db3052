/*
 * Lets the player collect money by raycast. When hit within 1.6 units, it asks the parent's
 * IMoneyGetter for an amount; if the amount is positive, it adds it to the wallet and shows a
 * message with the amount, otherwise it shows an error. Start finds the Money singleton and the
 * IMoneyGetter and sets up a highlight with one interaction hint.
 */
using Club;
using UnityEngine;

public class MoneyGetter : Raycast
{
    ItemDescriptor.Code[] cds;
    ItemHighlight highlighter;
    float castDistance = 1.6f;
    public interface IMoneyGetter {
        int GetMoney();
    }
    IMoneyGetter mn;

    Money money;
    public override void OnRaycast(float dist) {
        if (dist > castDistance) return;
        int mny = mn.GetMoney();
        if (mny <= 0) {
            Sing<ErrorHandler>.get.ShowError(5102, ErrorType.Neutral);
            return;
        }
        Sing<LeftMenu>.get.UpdateCurrentItem(1);
        money.AddMoney(mny, PayType.Wallet);
        Sing<ErrorHandler>.get.ShowError(Language.ReadSentence(5103, true) + " " + mny + Money.currency, ErrorType.Positive);
    }

    void Start()
    {
        money = Sing<Money>.get;
        mn = GetComponentInParent<IMoneyGetter>();
        highlighter = gameObject.AddComponent<ItemHighlight>();
        highlighter.outlined = false;
        cds = new ItemDescriptor.Code[1];
        highlighter.SetData(castDistance, new ItemDescriptor.Code[] {
            new ItemDescriptor.Code(5101, "Interact")
        }, CursorType.Money, manualtags);
    }

}
