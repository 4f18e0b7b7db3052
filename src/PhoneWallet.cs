/*
 * Charges a card payment through Money and posts a phone notification with the wallet icon. A
 * success posts a sentence plus the price, a failure posts a different sentence, and the method
 * returns whether the payment went through.
 */
using UnityEngine;

public class PhoneWallet : MonoBehaviour, INotifable
{
    public Sprite ico;
    Phone phone;
    public Sprite notifyImage{get => ico;}
    public string header {get => "Wallet";}
    void Awake(){
        phone = Sing<Phone>.get;
    }
    public bool MakePayment(int price, string sender){
        bool pay = Sing<Money>.get.MakePurchase(price, PayType.Card);
        if(pay){
            phone.Notify(this, Language.ReadSentence(59, true)+" - "+price+"$", sender, false);
        }
        else{
            phone.Notify(this, Language.ReadSentence(60, true), sender, false);
        }
        return pay;
    }
}
