/*
 * Lets the player read a book with the mouse button: the read plays an item animation and, when
 * that ends, the parent Stats records the book as read today.
 */
using UnityEngine;

public class BookRead : CommandReceiver
{
    public interface IBookExperience
    {
        void OnEndRead(BookRead book);
    }

    public AnimationClip clip;

    public AudioClip animsound;

    public Item itm;

    private DayCycle dayc;

    public int bookName;

    private static string[] empty = new string[0];

    private LegacyItemAnimer animer;

    private void Start()
    {
        this.dayc = Sing<DayCycle>.get;
        this.itm = base.GetComponent<Item>();
        this.animer = new LegacyItemAnimer(this.itm);
    }

    public override KeyCode[] kcodes
    {
        get
        {
            return new KeyCode[]
            {
                Controls.MouseHit
            };
        }
    }

    public override string[] rTag
    {
        get
        {
            // There are no string tags, so only the key command starts a read.
            return BookRead.empty;
        }
    }

    public override void OnReceiveCommand(string tag, object source, object arg)
    {
    }

    private void StartRead()
    {
        Stats stat = base.GetComponentInParent<Stats>();
        // A running animation or a refusal from Stats cancels the read, and error 278 is shown if
        // this book was already read today.
        if (animer.isPlaying || !stat.AllowRead(this, true))
        {
            return;
        }
        if (stat.ReadedToday(bookName))
        {
            Sing<ErrorHandler>.get.ShowError(278, ErrorType.Neutral, false);
            return;
        }
        // The animation runs for 70% of the clip length; its end callback checks again because the
        // state may change while it plays, and it records the book only when OnEndRead succeeds.
        animer.Animate(clip.length * 0.7f, clip, () =>
        {
            if (stat != null)
            {
                if (stat.ReadedToday(bookName))
                {
                    Sing<ErrorHandler>.get.ShowError(278, ErrorType.Neutral, false);
                    return;
                }

                if (stat.OnEndRead(this, true))
                {
                    stat.ReadForToday(bookName);
                }
            }
        }, () => false, null);
        Sing<Player>.get.PlaySound(animsound, 0.28f);
    }

    public override void OnReceiveCommand(KeyCode code, object source, object arg)
    {
        this.StartRead();
    }
}
