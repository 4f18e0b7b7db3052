/*
 * Exercises the phone, its camera and gallery, the Ibay marketplace and the mail counter through
 * whole scenes, with no direct calls into their internals beyond setup. Each test builds a fresh
 * scene with PhoneScene.Build, then advances game time with EngineLoop (single frames, fixed
 * spans, or polling with RunUntil under a time cap), presses keys and clicks UI objects, and
 * checks the resulting state, texts and money. PhoneScene registers the item prefabs, assembles
 * the phone and counter hierarchies from marked path strings through N, and wires them into the
 * components before they first wake. Every test ends with GameScene.AssertNoErrors, so a logged
 * error fails it even if every other assertion holds.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

// The phone, its camera and gallery, the Ibay marketplace and the mail counter, driven by
// frames, keys and clicks on the phone's screen.
public class PhoneJobTests : TestBase
{
    // Interact at the counter opens its dialog, whose Start runs then (the loader, Ibay, phone and
    // player it looks up); a delivered parcel is chosen, its delivery is paid from the wallet and a
    // box with the item comes out.
    [Fact]
    public void MailCounterHandsOutADeliveredParcelInABox()
    {
        var p = PhoneScene.Build();
        var bought = p.ibay.ibayitems[0];
        p.ibay.AddBuyedItems(new[] { bought });
        // Runs 245 s in 0.5 s frames, which is past the 240 s upper bound on delivery, so the
        // parcel has arrived whatever delay was rolled.
        EngineLoop.Run(245, 0.5f);
        Assert.False(bought.OnWay);
        p.OpenCounter();
        GameScene.Click(p.dialog.getButton.gameObject);
        EngineLoop.Run(0.5f);
        // The pivot holds one entry per parcel, built from pack_instance, whose first child is its
        // "row!" object. GetChild(0).GetChild(0) is therefore the clickable row of the first
        // parcel.
        var row = p.dialog.gt_pack_pivot.GetChild(0).GetChild(0).gameObject;
        GameScene.Click(row);
        Assert.Contains(bought.name, p.dialog.packinfo.text);
        float wallet = p.s.money.walletmoney.val;
        GameScene.Click(p.dialog.take_pack.gameObject);
        EngineLoop.Run(2);
        // The wallet is debited by exactly the item's delivery price and nothing more, and the
        // parcel then leaves buyedItems.
        Assert.Equal(wallet - bought.deliveryPrice, p.s.money.walletmoney.val);
        Assert.Empty(p.ibay.buyedItems);
        // Single also proves that exactly one BoxedItem exists, so a second box spawned by a
        // repeated take would fail here.
        var box = UnityEngine.Object.FindObjectsOfType<BoxedItem>().Single();
        Assert.Equal(bought.item.getId, box.GetItemID());
        GameScene.AssertNoErrors();
    }

    // From the listings through categories, details, a like and the basket to a card payment that
    // is refused without money and goes through with it; the parcel arrives 120-240 s later.
    [Fact]
    public void IbayBuysTheBasketByCardAndTheParcelArrives()
    {
        var p = PhoneScene.Build();
        var ibay = p.ibay;
        // The opening listings are the first batch of the same 4-10 size that a new day adds.
        Assert.InRange(ibay.ibayitems.Count, 4, 10);
        p.OpenApp(2);
        var find = ibay.window.Find("pageFind");
        // The find page shows at most 6 rows at first. With 8 listings, for example, Min gives 6.
        Assert.Equal(Math.Min(6, ibay.ibayitems.Count), find.Find("list").childCount);
        var wanted = ibay.ibayitems[0];
        GameScene.Click(find.Find("categories").gameObject);
        // The nine rows come from the categs array built in PhoneScene, ids 300 to 308.
        Assert.Equal(9, ibay.categories.pivot.childCount);
        // The listing's category value is used directly as the row position under the categories
        // pivot.
        GameScene.Click(ibay.categories.pivot.GetChild(wanted.category).gameObject);
        EngineLoop.Run(0.5f);
        var rows = find.Find("list");
        // The filtered list is not capped at six, because it shows every listing in the chosen
        // category.
        Assert.Equal(ibay.ibayitems.Get().Count(x => x.category == wanted.category), rows.childCount);
        // "tosaves" is the like button inside each product row. Clicking it sets liked on the
        // underlying listing.
        GameScene.Click(rows.GetChild(0).Find("tosaves").gameObject);
        Assert.True(wanted.liked);
        GameScene.Click(find.Find("saved").gameObject);
        // The saves page row carries a "name" Text child, made by its Pref, which shows the liked
        // listing's name.
        Assert.Equal(wanted.name, ibay.saves.pivot.GetChild(0).Find("name").GetComponent<Text>().text);
        GameScene.Click(ibay.saves.pivot.GetChild(0).gameObject);
        Assert.Equal(wanted.name, ibay.descriptor.prodName.text);
        GameScene.Click(ibay.descriptor.basket.gameObject);
        Assert.True(wanted.inBasket);
        EngineLoop.Run(0.5f);
        // Half a second after the item goes into the basket, the description window has closed
        // itself.
        Assert.False(ibay.descriptor.gameObject.activeSelf);

        GameScene.Click(ibay.basket_pref.gameObject);
        var buy = ibay.basketList.buy.mainbuy.gameObject;
        // The first attempt is made with no card money, so it must be refused and leave buyedItems
        // empty.
        GameScene.Click(buy);
        EngineLoop.Run(1);
        // NotifierText reads the second line of the phone notification, where the refusal text
        // appears.
        Assert.Equal(Language.ReadSentence(60, false), NotifierText(p));
        Assert.Empty(ibay.buyedItems);
        // Adding price + 5 leaves exactly 5 on the card after payment. For a price of 40, 45 goes
        // in and 5 remains.
        p.s.money.AddMoney(wanted.price + 5, PayType.Card);
        GameScene.Click(buy);
        EngineLoop.Run(1);
        // The final argument is the number of decimal places of precision for the float
        // comparison.
        Assert.Equal(5, p.s.money.cardmoney.val, 3);
        Assert.Equal(wanted, ibay.buyedItems.Single());
        Assert.DoesNotContain(wanted, ibay.ibayitems.Get());
        // RunUntil gives up after 250 s. A true result means OnWay cleared within that span.
        Assert.True(EngineLoop.RunUntil(() => !wanted.OnWay, 250, 0.5f));
        // The purchase happened about 2 s into the run, so arrival within 120-240 s of it lands
        // between 120 and 245 on the clock.
        Assert.InRange(Time.time, 120, 245);
        EngineLoop.Run(1);
        // The badge on the notifications tab lights up once the parcel arrives.
        Assert.True(ibay.getNotify.notifier.gameObject.activeSelf);
        GameScene.AssertNoErrors();
    }

    // A new day adds 4-10 listings from the templates; 100-400 s later the expired ones are dropped
    // and another batch comes.
    [Fact]
    public void IbayListingsAreRefreshedDaily()
    {
        var p = PhoneScene.Build();
        var items = p.ibay.ibayitems;
        int first = items.Count;
        // A new day arrives within 2000 s of game time and triggers the daily batch.
        Assert.True(EngineLoop.RunUntil(() => p.s.day.GetDay() == 1, 2000, 0.5f));
        Assert.InRange(items.Count - first, 4, 10);
        Assert.All(items.Get(), x => Assert.Contains(x.item, p.ibay.itemTemplates.Select(t => t.item)));
        // The listings already overdue are captured before waiting, so their removal can be
        // checked afterwards.
        var expired = items.Get().Where(x => x.Overdued()).ToList();
        // left is the count that should survive the purge. The new batch is then measured against
        // it.
        int left = items.Count - expired.Count;
        // 401 s is past the 400 s upper bound on the refresh delay.
        EngineLoop.Run(401, 0.5f);
        Assert.DoesNotContain(items.Get(), x => expired.Contains(x));
        Assert.InRange(items.Count - left, 4, 10);
        GameScene.AssertNoErrors();
    }

    // Shipping a reserved sale: the code field keeps only the code's letters; an unknown code (114),
    // an empty zone (112) and a wrong item (113) are refused; the loose item is boxed first (the
    // parcel holds its id), then sent (117); the buyer pays and reviews 120-240 s later, which the
    // profile and reviews pages show.
    [Fact]
    public void MailCounterBoxesAndShipsAReservedSale()
    {
        var p = PhoneScene.Build();
        var ibay = p.ibay;
        var sale = p.Sell(80, ItemState.Good);
        sale.Reserve();
        string code = sale.GetShipCode();
        p.OpenCounter();
        var d = p.dialog;
        GameScene.Click(d.sendButton.gameObject);
        EngineLoop.Run(0.5f);
        // A five-letter code that was never issued is refused with sentence 114, and the field is
        // cleared.
        d.codeField.text = "AAAAA";
        GameScene.Click(d.codesendlab.gameObject);
        Assert.Equal(Language.ReadSentence(114, false), p.s.errors.GetComponent<Text>().text);
        Assert.Equal("", d.codeField.text);
        // The field upper-cases its input and drops characters outside the code alphabet. If the
        // code is "AB12C", typing "eab12c-9" shows "AB12C", because 'E', '-' and '9' are not in
        // the alphabet.
        d.codeField.text = "e" + code.ToLower() + "-9";
        Assert.Equal(code, d.codeField.text);
        GameScene.Click(d.codesendlab.gameObject);
        EngineLoop.Run(0.5f);
        Assert.True(d.sendDialog.gameObject.activeSelf);
        // Gives the send dialog's opening time to finish before the first Send.
        EngineLoop.Run(2.5f);

        // With nothing in the zone, Send reports sentence 112 in red.
        Assert.Equal(Sent(112), Send(d));
        var zone = p.counter.sendBounds.bounds.center;
        // Template 1's item differs from the sale's template 0 item, so the counter rejects it
        // with 113.
        var wrong = p.s.loader.CreateItem(ibay.itemTemplates[1].item.getId);
        wrong.transform.position = zone;
        Assert.Equal(Sent(113), Send(d));
        UnityEngine.Object.Destroy(wrong.gameObject);
        var loose = p.s.loader.CreateItem(sale.item.getId);
        loose.transform.position = zone;
        // One frame lets the trigger register the item placed in the zone before Send is pressed.
        EngineLoop.Step();
        // With a loose item of the right id in the zone, the first Send boxes it rather than
        // shipping it.
        Send(d);
        EngineLoop.Run(0.1f);
        // Unity's overloaded == reports a destroyed object as null, which is how the consumed item
        // is detected.
        Assert.True(loose == null);
        var box = UnityEngine.Object.FindObjectsOfType<BoxedItem>().Single();
        Assert.Equal(sale.item.getId, box.GetItemID());
        // After boxing, the send button's label changes to sentence 90, the second-stage action.
        Assert.Equal(Language.ReadSentence(90, false), d.sendlabtext.text);
        // The second Send ships the box and marks the sale as sent.
        Send(d);
        Assert.Equal(Language.ReadSentence(117, false), p.s.errors.GetComponent<Text>().text);
        Assert.True(sale.sended);
        EngineLoop.Run(0.5f);
        Assert.True(box == null);
        // The buyer's payment and review arrive within 250 s, which covers the 120-240 s delay.
        Assert.True(EngineLoop.RunUntil(() => ibay.mySells == 1, 250, 0.5f));
        // The card starts empty, so 80 is exactly the sale price paid in.
        Assert.Equal(80, p.s.money.cardmoney.val, 3);
        // With a single review, the seller rating equals that review's rating.
        Assert.Equal(ibay.reviews[0].rating, ibay.myrating);
        Assert.Empty(ibay.mySellItems.Get());
        p.OpenApp(2);
        GameScene.Click(ibay.window.Find("lowpanel/profile").gameObject);
        Assert.Equal("1", ibay.window.Find("pageProfile/sells").GetComponent<Text>().text);
        GameScene.Click(ibay.window.Find("pageProfile/reviews").gameObject);
        Assert.Equal(sale.name, ibay.reviewList.pivot.GetChild(0).Find("sellerName").GetComponent<Text>().text);
        GameScene.AssertNoErrors();
    }

    // A session from the camera page: a shot of the part 3 m ahead carries its sale data, one 8 m
    // away none; 15 shots are kept; the wheel zooms; right click ends it. The gallery opens the
    // last shot and its bin deletes it.
    [Fact]
    public void CameraShotsAreTaggedKeptAndDeletedInTheGallery()
    {
        var p = PhoneScene.Build();
        var part = p.s.loader.CreateItem(452);
        var eye = p.s.player.cam.transform;
        // The part is placed 3 m from the player's eye, close enough for the shot to carry its
        // data.
        part.transform.position = eye.position + Vector3.left * 3;
        p.s.LookAt(part);
        p.OpenApp(0);
        GameScene.Click(p.camPage.button.gameObject);
        EngineLoop.Run(0.3f);
        Assert.True(p.cam.SessStart);
        Tap(KeyCode.Mouse0);
        // ReadData(0, ...) returns false when a shot holds no tagged object, as checked for the
        // distant shot.
        Assert.True(p.cam.allImages[0].ReadData(0, out string data));
        var tag = IbaySold.ReadCameraData(data);
        // The name comes from Part's "ram" + id, and templateId 1 matches 452's position in
        // PhoneScene.Templates.
        Assert.Equal(("ram452", 1, 300), (tag.name, tag.templateId, tag.category));
        // At 8 m the part is too far away, so the next shot carries no data.
        part.transform.position = eye.position + Vector3.left * 8;
        Tap(KeyCode.Mouse0);
        Assert.False(p.cam.allImages[1].ReadData(0, out _));
        var first = p.cam.allImages[0];
        // Fourteen more shots make 16 in all. The gallery keeps 15, so the oldest is dropped.
        for (int i = 0; i < 14; i++) Tap(KeyCode.Mouse0);
        Assert.Equal(15, p.cam.allImages.Count);
        Assert.DoesNotContain(first, p.cam.allImages.Get());
        // The wheel axis is held at 1 for half a second and then released, so the zoom stops
        // changing.
        EngineLoop.SetAxis("Mouse ScrollWheel", 1);
        EngineLoop.Run(0.5f);
        EngineLoop.SetAxis("Mouse ScrollWheel", 0);
        Assert.Equal(1, p.cam.zoom_value, 3);
        Assert.Equal("5x", p.camPage.zoom.text);
        // A right click ends the session.
        Tap(KeyCode.Mouse1);
        Assert.False(p.cam.SessStart);

        EngineLoop.Run(0.5f);
        GameScene.Click(p.camPage.imageIco.gameObject);
        EngineLoop.Run(0.5f);
        var photos = p.phone.GetComponent<PhonePhotos>();
        // The picker shows one entry per kept shot, in the same order as allImages.
        Assert.Equal(15, photos.photomanager.photoPivot.childCount);
        var last = p.cam.allImages[14];
        // Gallery entry 14 is the newest shot, allImages[14].
        GameScene.Click(photos.photomanager.photoPivot.GetChild(14).gameObject);
        EngineLoop.Run(0.5f);
        Assert.Equal(last.texture, photos.photoviewer.image.texture);
        // The bin removes the viewed shot from allImages immediately, with no extra frame.
        GameScene.Click(photos.photoviewer.trash.gameObject);
        Assert.Equal(14, p.cam.allImages.Count);
        Assert.DoesNotContain(last, p.cam.allImages.Get());
        GameScene.AssertNoErrors();
    }

    // An advert from a tagged photo: refused without a photo (73), without a price (86) and over
    // twice the normal price (87); placed, it is viewed until a buyer reserves it with a ship code;
    // not shipped in time it comes back on sale with a fine, which blocks adverts (104) until it is
    // paid on the fines page.
    [Fact]
    public void IbayAdvertIsCheckedReservedAndFinedWhenNotShipped()
    {
        var p = PhoneScene.Build();
        var ibay = p.ibay;
        var part = p.s.loader.CreateItem(452);
        part.transform.position = p.s.player.cam.transform.position + Vector3.left * 3;
        p.s.LookAt(part);
        p.OpenApp(0);
        GameScene.Click(p.camPage.button.gameObject);
        EngineLoop.Run(0.3f);
        // One shot of the part at 3 m, then a right click ends the session. The shot is the photo
        // the advert uses.
        Tap(KeyCode.Mouse0);
        Tap(KeyCode.Mouse1);
        GameScene.Click(p.home.gameObject);
        EngineLoop.Run(0.5f);
        p.OpenApp(2);
        GameScene.Click(ibay.window.Find("lowpanel/sells").gameObject);
        GameScene.Click(ibay.window.Find("pageSells/place").gameObject);
        // Lets the advert window run its first frame before "place" is tried without a photo.
        EngineLoop.Step();
        var a = ibay.setAdvert;
        Assert.Equal(Language.ReadSentence(73, false), Notice(a));
        ChoosePhoto(p);
        // Choosing the tagged photo fills the price with the item's normalPrice of 100 set in
        // Part.
        Assert.Equal("100$", a.inpfield.text);
        a.inpfield.text = "";
        Assert.Equal(Language.ReadSentence(86, false), Notice(a));
        // 201 is more than twice the normal price of 100, so the price is refused with 87.
        a.inpfield.text = "201";
        Assert.Equal(Language.ReadSentence(87, false), Notice(a));
        a.inpfield.text = "100";
        GameScene.Click(a.placeAdvert.gameObject);
        var sale = ibay.mySellItems.Get().Single();
        // The condition recorded on the advert is Great, as set when the advert was placed.
        Assert.Equal((100, ItemState.Great), (sale.price, sale.itmstate));
        EngineLoop.Run(0.5f);
        Assert.Equal(1, ibay.window.Find("pageSells/list").childCount);

        // Seeding Random makes the buyer's views and the moment of reservation repeat from run to
        // run.
        UnityEngine.Random.InitState(13);
        Assert.True(EngineLoop.RunUntil(() => sale.reserved, 3000, 0.5f));
        Assert.True(sale.views > 0);
        // A ship code is five characters drawn from this alphabet.
        Assert.Matches("^[ABCDFG123467]{5}$", sale.GetShipCode());
        Assert.True(ibay.getNotify.notifier.gameObject.activeSelf);
        // Within 901 s of the reservation the shipping deadline passes and a fine is issued.
        Assert.True(EngineLoop.RunUntil(() => ibay.fines.Count > 0, 901, 0.5f));
        Assert.False(sale.reserved);
        // Once the reservation lapses, the advert is back on sale with no ship code.
        Assert.Equal("", sale.GetShipCode());
        GameScene.Click(ibay.window.Find("pageSells/place").gameObject);
        ChoosePhoto(p);
        // While a fine is unpaid, placing another advert is refused with 104.
        Assert.Equal(Language.ReadSentence(104, false), Notice(a));
        GameScene.Click(a.exit.gameObject);
        EngineLoop.Run(0.5f);

        GameScene.Click(ibay.window.Find("lowpanel/profile").gameObject);
        GameScene.Click(ibay.window.Find("pageProfile/fines").gameObject);
        // Adds 15 to the card. After paying, 5 remains, so the fine cost 10.
        p.s.money.AddMoney(15, PayType.Card);
        // Row child 4 is "pay!". The fines row template's children are ico, i, type, date, pay and
        // cost, in that order.
        GameScene.Click(ibay.getFines.pivot.GetChild(0).GetChild(4).gameObject);
        Assert.Empty(ibay.fines.Get());
        Assert.Equal(5, p.s.money.cardmoney.val, 3);
        GameScene.AssertNoErrors();
    }

    // A sale is judged when the buyer receives it: an item in a worse state than advertised is fined
    // a third of the price (70), one worth far less than asked half of it, one as advertised not at
    // all; each is paid in full.
    [Fact]
    public void IbayFinesAShippedItemWorseThanItsAdvertOnArrival()
    {
        var p = PhoneScene.Build();
        var ibay = p.ibay;
        // All three sales ask 90. The wear values set below differ, so the items arrive in
        // different states.
        Ship(p.Sell(90, ItemState.Great), 0.5f);
        Ship(p.Sell(90, ItemState.Normal), 0.3f);
        Ship(p.Sell(90, ItemState.Normal), 0.5f);
        Assert.Empty(ibay.fines.Get());
        Assert.True(EngineLoop.RunUntil(() => ibay.mySells == 3, 250, 0.5f));
        // Both fines have type 70. A third of 90 is 30 and half of 90 is 45, and the third sale
        // draws no fine.
        Assert.Equal(new[] { (70, 30), (70, 45) }, ibay.fines.Get().Select(f => (f.typename, f.finecost)).OrderBy(f => f.finecost));
        // Each buyer pays the full 90, so 3 × 90 = 270 arrives regardless of the fines.
        Assert.Equal(270, p.s.money.cardmoney.val, 3);
        GameScene.AssertNoErrors();

        void Ship(SellItem sale, float wear)
        {
            sale.Reserve();
            var item = p.s.loader.CreateItem(sale.item.getId);
            // Sets the item's wear before shipping, which decides the state the buyer finds on
            // arrival.
            item.GetComponent<TechnicItem>().SetWearTearExtern(wear);
            // The call returns true when the code matches a reserved sale and the item is
            // accepted.
            Assert.True(ibay.SendItem(sale.GetShipCode(), item.GetComponent<IbaySold>()));
        }
    }

    // An own advert opens from the sells page; reserved, its price is locked and it has no bin;
    // otherwise the price takes only digits, at least 3, and the bin deletes the advert.
    [Fact]
    public void OwnAdvertIsRepricedAndDeletedUntilReserved()
    {
        var p = PhoneScene.Build();
        var ibay = p.ibay;
        var sale = p.Sell(80, ItemState.Good);
        // The second advert is reserved, so it becomes list row 1 and the unreserved one is row 0.
        p.Sell(80, ItemState.Good).Reserve();
        p.OpenApp(2);
        GameScene.Click(ibay.window.Find("lowpanel/sells").gameObject);
        var list = ibay.window.Find("pageSells/list");
        var g = ibay.getAdvert;
        GameScene.Click(list.GetChild(1).gameObject);
        Assert.True(g.inpfield.readOnly);
        Assert.False(g.delete.gameObject.activeSelf);
        GameScene.Click(g.exit.gameObject);
        EngineLoop.Run(0.5f);
        GameScene.Click(list.GetChild(0).gameObject);
        Assert.False(g.inpfield.readOnly);
        // "1a20" keeps only its digits, giving 120. "2" is raised to the minimum of 3, so it shows
        // "3$" and sets the price to 3.
        foreach (var (typed, shown, price) in new[] { ("1a20", "120$", 120), ("2", "3$", 3) })
        {
            g.inpfield.text = typed;
            // Setting text from code does not raise onEndEdit, so it is invoked by hand to apply
            // the price.
            g.inpfield.onEndEdit.Invoke(g.inpfield.text);
            Assert.Equal((shown, price), (g.inpfield.text, sale.price));
        }
        GameScene.Click(g.delete.gameObject);
        EngineLoop.Run(0.5f);
        Assert.DoesNotContain(sale, ibay.mySellItems.Get());
        Assert.False(g.gameObject.activeSelf);
        // Only the reserved advert's row remains after the delete.
        Assert.Equal(1, list.childCount);
        GameScene.AssertNoErrors();
    }

    // Taps "place advert" and gives the notice it shows.
    static string Notice(PFSetAdvert a)
    {
        // Clearing the notice first keeps a stale message from passing as the new one.
        a.notice.text = "";
        GameScene.Click(a.placeAdvert.gameObject);
        return a.notice.text;
    }

    /// <summary>
    /// Opens the photo picker from the advert window and takes the first photo. The waits cover
    /// each window's opening.
    /// </summary>
    internal static void ChoosePhoto(PhoneScene p)
    {
        EngineLoop.Run(0.5f);
        GameScene.Click(p.ibay.setAdvert.chPhoto.gameObject);
        EngineLoop.Run(0.5f);
        GameScene.Click(p.phone.GetComponent<PhonePhotos>().photomanager.photoPivot.GetChild(0).gameObject);
        EngineLoop.Run(0.5f);
    }

    /// <summary>
    /// One frame with the key down and one with it up, so both the press and the release are seen.
    /// </summary>
    static void Tap(KeyCode key)
    {
        EngineLoop.Press(key);
        EngineLoop.Step();
        EngineLoop.Release(key);
        EngineLoop.Step();
    }

    /// <summary>
    /// The counter shows errors wrapped in red rich-text color tags, so expected texts are wrapped
    /// the same way.
    /// </summary>
    static string Sent(int code) => "<color=red>" + Language.ReadSentence(code, false) + "</color>";

    /// <summary>
    /// Presses the send button and returns the text the dialog then shows.
    /// </summary>
    static string Send(MailDialog d)
    {
        GameScene.Click(d.send.gameObject);
        return d.sendtext.text;
    }

    // An app opens from its icon and the home button closes it; a notification slides in and out;
    // the feed keeps the last 10, and a tapped one opens its page (the fines) and leaves the feed;
    // the wallet pays the fine by card and says so.
    [Fact]
    public void PhoneOpensAppsGoesHomeAndShowsNotifications()
    {
        var p = PhoneScene.Build();
        var ibay = p.ibay;
        p.OpenApp(2);
        Assert.True(ibay.window.gameObject.activeSelf);
        GameScene.Click(p.home.gameObject);
        EngineLoop.Run(0.5f);
        Assert.False(ibay.window.gameObject.activeSelf);
        // Adds eleven fines of type 69 costing 10 to 20. Each one raises a notification.
        for (int i = 0; i < 11; i++) ibay.AddFine(new IbayFine(69, 10 + i));
        var note = p.phone.notifier.main;
        Assert.True(note.gameObject.activeSelf);
        EngineLoop.Run(0.5f);
        // With the linear curve, the banner has reached endYpos (-50) after 0.5 s.
        Assert.Equal(p.phone.endYpos, note.localPosition.y);
        EngineLoop.Run(2);
        // The banner has hidden itself two seconds later.
        Assert.False(note.gameObject.activeSelf);

        p.OpenApp(2);
        GameScene.Click(ibay.window.Find("lowpanel/notific").gameObject);
        // Eleven notifications were raised, and the feed keeps only the last 10.
        Assert.Equal(10, ibay.getNotify.pivot.childCount);
        GameScene.Click(ibay.getNotify.pivot.GetChild(0).gameObject);
        EngineLoop.Run(0.5f);
        // The tapped notification leaves the feed, and its fines page is open.
        Assert.Equal(9, ibay.getNotify.pivot.childCount);
        Assert.True(ibay.getFines.gameObject.activeSelf);
        p.s.money.AddMoney(10, PayType.Card);
        GameScene.Click(ibay.getFines.pivot.GetChild(0).GetChild(4).gameObject);
        // The wallet message reads sentence 59 followed by the amount paid, " - 10$".
        Assert.Equal(Language.ReadSentence(59, false) + " - 10$", NotifierText(p));
        // One of the eleven fines is paid, so 10 remain.
        Assert.Equal(10, ibay.fines.Count);
        GameScene.AssertNoErrors();
    }

    /// <summary>
    /// Takes the second line of the notification text.
    /// </summary>
    static string NotifierText(PhoneScene p) => p.phone.notifier.text.text.Split('\n')[1];
}

// The phone as the scene holds it: one object with the Phone, its camera, gallery, wallet and the
// Ibay app, its app windows under windowsRoot, the Ibay pages with their row templates; the mail
// counter in front of the player with its dialog among the DataShower's panels. The Ibay templates'
// items are RAM sticks (PC parts that Ibay can sell), and 623 is the parcel.
public class PhoneScene
{
    /// <summary>
    /// The scene the phone is built into. It supplies the canvas, player, loader, money and menus.
    /// </summary>
    public GameScene s;
    public Phone phone;
    public Ibay ibay;
    public PhoneCamera cam;
    public CameraPage camPage;
    public label home;
    public Mailman counter;
    public MailDialog dialog;

    /// <summary>
    /// Each id is registered as a RAM prefab by Part. The order matters, because a template's
    /// position in this array is the templateId read from camera data.
    /// </summary>
    static readonly int[] Templates = { 450, 452, 454, 500, 501, 502, 503, 504, 505, 506, 507, 508, 509, 296, 298, 300,
        900, 901, 902, 903, 904, 905, 800, 801, 802, 803, 850, 851, 852, 400, 402, 404, 406, 408, 410, 412, 630, 631, 651, 650 };

    /// <summary>
    /// The prefabs must exist before GameScene.Build, which creates the loader that uses them.
    /// </summary>
    public static PhoneScene Build()
    {
        Prefabs();
        return Build(GameScene.Build());
    }

    // The Ibay templates' and the parcel's prefabs: registered before the scene is built.
    internal static void Prefabs()
    {
        foreach (int id in Templates) Part(id);
        var parcel = GameScene.Item(623);
        // The parcel prefab gets a BoxedItem that uses the prefab's own BoxCollider.
        parcel.gameObject.AddComponent<BoxedItem>().collid = parcel.GetComponent<BoxCollider>();
    }

    // The phone and the counter in a scene built with Prefabs.
    internal static PhoneScene Build(GameScene s)
    {
        var p = new PhoneScene { s = s };
        var root = N(p.s.canvas.transform, "phone~").gameObject;
        // The root stays inactive while it is built, so the components' Awake and OnEnable run
        // only once all references are set.
        root.SetActive(false);
        p.BuildPhone(root.transform);
        p.BuildCounter();
        root.SetActive(true);
        // Calls Start on the DataShower, then lets one frame run so the new components' Start
        // methods run too.
        EngineLoop.Call(p.s.shower, "Start");
        EngineLoop.Step();
        return p;
    }

    // One of the player's adverts: the first template's item at the price and condition given.
    public SellItem Sell(int price, ItemState state)
    {
        // A blank 64×64 texture serves as the advert's photo.
        var sale = new SellItem(new Texture2D(64, 64, TextureFormat.RGBA32, false), price, ibay, ibay.itemTemplates[0], state);
        // Adds the sale through Change, so the sales list is updated by the list's own method.
        ibay.mySellItems.Change(x => x.Add(sale));
        return sale;
    }

    // Takes the phone out (key 1) and taps the app's icon; the window has opened after.
    public void OpenApp(int icon)
    {
        // Key 1 is pressed only when the left menu's currentid is not 0. Otherwise the icon is
        // tapped straight away.
        if (s.leftMenu.currentid != 0)
        {
            EngineLoop.Press(KeyCode.Alpha1);
            EngineLoop.Step();
            EngineLoop.Release(KeyCode.Alpha1);
            EngineLoop.Run(0.5f);
        }
        GameScene.Click(phone.icos[icon].ico.gameObject);
        EngineLoop.Run(0.5f);
    }

    // Looks at the counter and presses Interact; the dialog's opening animation has run after.
    public void OpenCounter()
    {
        s.LookAt(counter);
        // Interact is held for one frame and then released.
        EngineLoop.Press(Controls.Interact);
        EngineLoop.Step();
        EngineLoop.Release(Controls.Interact);
        EngineLoop.Run(0.5f);
    }

    void BuildPhone(Transform r)
    {
        var go = r.gameObject;
        go.AddComponent<AudioSource>();
        phone = go.AddComponent<Phone>();
        cam = go.AddComponent<PhoneCamera>();
        var photos = go.AddComponent<PhonePhotos>();
        ibay = go.AddComponent<Ibay>();
        go.AddComponent<PhoneWallet>();
        // A linear 0-to-1 curve makes the phone and notifier animations move in proportion to
        // elapsed time.
        var curve = AnimationCurve.Linear(0, 0, 1, 1);
        phone.phoneTrans = s.leftMenu.lefth_t.GetChild(0);
        phone.smoothcurve = phone.smoothcurveOff = phone.notifcurve = curve;
        phone.endYpos = -50;
        phone.notifier = new Phone.Notifier { main = (RectTransform)N(r, "notifier~"), image = C<Image>(r, "notifier~/img#"), text = C<Text>(r, "notifier~/text") };
        phone.lockpanel = N(r, "lock~").gameObject;
        phone.masker = (RectTransform)N(r, "masker~");
        phone.windowsRoot = N(r, "windows~");
        var w = phone.windowsRoot;
        // The lock panel, masker and notifier start hidden. The notifier appears only when a
        // notification arrives.
        phone.lockpanel.SetActive(false);
        phone.masker.gameObject.SetActive(false);
        phone.notifier.main.gameObject.SetActive(false);

        cam.mask = N(r, "blur~").gameObject.AddComponent<BlurMask>();
        cam.mask.gameObject.SetActive(false);
        // The phone camera is a child of the player's camera, so it shares the player's view. It
        // renders into a 64×64 texture.
        cam.cam = N(s.player.cam.transform, "phonecam~").gameObject.AddComponent<Camera>();
        cam.cam.targetTexture = new RenderTexture(64, 64, 0);
        cam.camlight = N(r, "light~").gameObject.AddComponent<Light>();

        // Window makes each page inactive under the windows root, where a phone icon or another
        // page opens it.
        camPage = Window<CameraPage>(w, "camera");
        camPage.imageIco = C<RawImage>(camPage.transform, "last%");
        camPage.button = C<label>(camPage.transform, "shoot!");
        camPage.zoom = C<Text>(camPage.transform, "zoom");
        camPage.lightning = C<label>(camPage.transform, "light!");
        camPage.lightIco = C<Image>(camPage.transform, "light!/ico#");
        camPage.photoanimer = C<RawImage>(camPage.transform, "anim@");
        camPage.nullphoto = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        var photoPage = Window<PhotoPage>(w, "photos");
        photoPage.pivot = N(photoPage.transform, "list~");
        photoPage.imagepref = Pref(photoPage.transform, "%");
        photos.windHolder = w;
        photos.photomanager = Window<PF_PhotoManager>(w, "picker");
        photos.photomanager.exit = C<label>(photos.photomanager.transform, "exit!");
        photos.photomanager.photoPivot = N(photos.photomanager.transform, "list~");
        photos.photomanager.photoPref = Pref(photos.photomanager.transform, "%");
        photos.photomanager.textlabel = C<Text>(photos.photomanager.transform, "title");
        photos.photoviewer = Window<PF_PhotoViewer>(w, "viewer");
        photos.photoviewer.exit = C<label>(photos.photoviewer.transform, "exit!");
        photos.photoviewer.trash = C<label>(photos.photoviewer.transform, "trash!");
        photos.photoviewer.image = C<RawImage>(photos.photoviewer.transform, "photo@");

        var win = Window<RectTransform>(w, "ibay").transform;
        ibay.window = win;
        // The four bottom tabs of the Ibay window, each with an icon image.
        foreach (var tab in new[] { "finder", "profile", "notific", "sells" }) N(win, "lowpanel~/" + tab + "!/i#");
        var find = N(win, "pageFind~").gameObject.AddComponent<PageFind>();
        N(find.transform, "categories!");
        N(find.transform, "saved!");
        find.labelname = C<Text>(find.transform, "title");
        find.pivot = N(find.transform, "list~");
        // The product row template. Its "tosaves" and "rating" children are the ones the tests
        // look up.
        find.productPref = Pref(find.transform, "!", "ico~/i#", "name", "using", "tosaves!", "rating*", "price");
        var profile = Window<PageProfile>(win, "pageProfile");
        profile.rater = Rating(profile.transform);
        profile.sellcount = C<Text>(profile.transform, "sells");
        profile.tracking = C<label>(profile.transform, "tracking!");
        profile.saved = C<label>(profile.transform, "saved!");
        profile.reviews = C<label>(profile.transform, "reviews!");
        profile.fines = C<label>(profile.transform, "fines!");
        var sells = Window<PageSells>(win, "pageSells");
        sells.placeAdvert = C<label>(sells.transform, "place!");
        sells.pivot = N(sells.transform, "list~");
        sells.sellPref = Pref(sells.transform, "!", "name", "categ", "likes~/n", "views~/n", "price", "buyed~", "Ico@");
        var notify = Window<PageNotify>(win, "pageNotify");
        ibay.getNotify = notify;
        notify.icos = new ColoredSprite[4];
        notify.pivot = N(notify.transform, "list~");
        notify.pref = Pref(notify.transform, "!", "head/i#", "text").transform;
        // The badge on the notifications tab starts hidden and is shown when something new
        // arrives.
        notify.notifier = N(win, "lowpanel~/notific!/badge#");
        notify.notifier.gameObject.SetActive(false);
        notify.nonotifies = C<Text>(notify.transform, "none");
        ibay.basket_pref = N(win, "basket!");
        N(win, "basket!/notify#").gameObject.SetActive(false);
        // Nine categories with ids 300-308 and no sprites, one per row on the categories page.
        ibay.categs = Enumerable.Range(300, 9).Select(i => new PFCategories.Category(null, i)).ToArray();

        ibay.categories = Window<PFCategories>(w, "categories");
        ibay.categories.exit = C<label>(ibay.categories.transform, "exit!");
        ibay.categories.pivot = N(ibay.categories.transform, "list~");
        ibay.categories.categPref = Pref(ibay.categories.transform, "!", "ico~/i#", "name");
        var d = ibay.descriptor = Window<PFItemDescription>(w, "description");
        d.exit = C<label>(d.transform, "exit!");
        d.prodName = C<Text>(d.transform, "name");
        d.image = C<Image>(d.transform, "image#");
        d.description = C<Text>(d.transform, "description");
        d.price = C<Text>(d.transform, "price");
        d.delivery = C<Text>(d.transform, "delivery");
        d.state = C<Text>(d.transform, "state");
        d.rating = Rating(d.transform);
        d.username = C<Text>(d.transform, "user");
        d.sellcount = C<Text>(d.transform, "sells");
        d.tracker = C<label>(d.transform, "like$");
        d.basket = C<label>(d.transform, "tobasket$");
        d.scbar = N(d.transform, "scroll~").gameObject.AddComponent<Scrollbar>();
        ibay.saves = Window<PFSaves>(w, "saves");
        ibay.saves.exit = C<label>(ibay.saves.transform, "exit!");
        ibay.saves.pivot = N(ibay.saves.transform, "list~");
        ibay.saves.prodPref = Pref(ibay.saves.transform, "!", "ico~/i#", "using", "price", "name");
        var b = ibay.basketList = Window<PF_Basket>(w, "basketList");
        b.exit = C<label>(b.transform, "exit!");
        b.basketText = C<Text>(b.transform, "total");
        b.pivot = N(b.transform, "list~");
        b.productPref = Pref(b.transform, "!", "ico~/i#", "name", "price", "delete!");
        // The basket's buy button, with its label and the wait spinner shown during a payment.
        b.buy = new WaitedBuy { mainbuy = C<label>(b.transform, "buy!"), labelpivot = N(b.transform, "buy!/text").gameObject, waiter = (RectTransform)N(b.transform, "wait#") };
        b.emptybasket_pref = Window<RectTransform>(w, "empty").transform;
        N(b.emptybasket_pref, "panel~/back!");
        ibay.tracking = Window<PFTracking>(w, "tracking");
        ibay.tracking.exit = C<label>(ibay.tracking.transform, "exit!");
        ibay.tracking.pivot = N(ibay.tracking.transform, "list~");
        ibay.tracking.productPref = Pref(ibay.tracking.transform, "~", "ico~/i#", "name", "data", "status");
        ibay.reviewList = Window<PFReviews>(w, "reviews");
        ibay.reviewList.exit = C<label>(ibay.reviewList.transform, "exit!");
        ibay.reviewList.pivot = N(ibay.reviewList.transform, "list~");
        ibay.reviewList.reviewPref = Pref(ibay.reviewList.transform, "~", "ico~/i@", "name", "sellerName", "rating*", "data", "descr");
        var a = ibay.setAdvert = Window<PFSetAdvert>(w, "setAdvert");
        a.exit = C<label>(a.transform, "exit!");
        a.chPhoto = C<label>(a.transform, "photo!");
        a.notice = C<Text>(a.transform, "notice");
        N(a.transform, "notice/i#");
        a.condition = N(a.transform, "condition~").gameObject.AddComponent<ExDropdown>();
        a.condition.captionText = C<Text>(a.transform, "condition~/caption");
        a.allData = N(a.transform, "data~");
        a.category = C<Text>(a.allData, "category");
        a.itemName = C<Text>(a.allData, "name");
        a.recommendPrice = C<Text>(a.allData, "recommended");
        a.placeAdvert = C<label>(a.transform, "place!");
        a.inpfield = N(a.transform, "price~").gameObject.AddComponent<InputField>();
        a.actualImage = C<RawImage>(a.transform, "image@");
        a.chosePhoto = C<Text>(a.transform, "choose");
        var g = ibay.getAdvert = Window<PF_GetAdvert>(w, "getAdvert");
        g.exit = C<label>(g.transform, "exit!");
        g.image = C<RawImage>(g.transform, "image@");
        g.description = C<Text>(g.transform, "state");
        g._name = C<Text>(g.transform, "name");
        g.likes = C<Text>(g.transform, "likes");
        g.views = C<Text>(g.transform, "views");
        g.delete = C<label>(g.transform, "delete!");
        g.stateLabel = C<Text>(g.transform, "sent");
        g.sendingLabel = N(g.transform, "sending~").gameObject;
        g.sendcode = C<Text>(g.transform, "sending~/code");
        g.waittime = C<Text>(g.transform, "sending~/time");
        g.inpfield = N(g.transform, "price~").gameObject.AddComponent<InputField>();
        g.editable = C<Image>(g.transform, "price~/edit#");
        ibay.getFines = Window<PF_Fines>(w, "fines");
        ibay.getFines.exit = C<label>(ibay.getFines.transform, "exit!");
        ibay.getFines.pivot = N(ibay.getFines.transform, "list~");
        // The fines row template. Its fifth child, "pay", is the button the tests click.
        ibay.getFines.productPref = Pref(ibay.getFines.transform, "~", "ico#", "i#", "type", "date", "pay!", "cost");

        home = C<label>(r, "homebutton!");
        home.OnClick.AddListener(phone.Home);
        // The icon order is camera, photos, ibay, so OpenApp(0) opens the camera and OpenApp(2)
        // opens Ibay. Each icon's window is found by the same name under the windows root.
        phone.icos = new[] { "camera", "photos", "ibay" }.Select(n => new Phone.Ico { ico = C<label>(r, "home~/" + n + "!"), window = w.Find(n) }).ToArray();
    }

    void BuildCounter()
    {
        // A unit box 1.2 m in front of the player's eye, which OpenCounter looks at.
        var box = Scenery.Box("counter", Vector3.one, s.player.cam.transform.position + new Vector3(0, 0, 1.2f));
        box.gameObject.AddComponent<BoxCollider>();
        counter = box.gameObject.AddComponent<Mailman>();
        counter.cam = N(box.transform, "zonecam~").gameObject.AddComponent<Camera>();
        counter.getSpawn = N(box.transform, "get~");
        // Received parcels and junk both spawn at the same world point, (-2, 0, 1).
        counter.getSpawn.position = new Vector3(-2, 0, 1);
        counter.junkSpawn = counter.getSpawn;
        var zone = N(box.transform, "zone~");
        // The trigger zone sits at (2, 0.5, 1). The same collider serves for both sending and
        // receiving, and its centre is where the tests drop items.
        zone.position = new Vector3(2, 0.5f, 1);
        var trigger = zone.gameObject.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        counter.sendBounds = counter.getBounds = trigger;

        // The mail dialog is a panel under the DataShower, not under the phone.
        var m = dialog = Window<MailDialog>(s.shower.transform, "mail");
        m.getButton = C<label>(m.transform, "get!");
        m.sendButton = C<label>(m.transform, "send!");
        m.getDialog = (RectTransform)N(m.transform, "getDialog~");
        m.gt_pack_pivot = N(m.getDialog, "list~");
        m.pack_instance = Pref(m.getDialog, "~", "row!/i#", "row!/seller");
        m.packinfo = C<Text>(m.getDialog, "info");
        m.payInfo = C<Text>(m.getDialog, "pay");
        m.paymentIco = C<Image>(m.getDialog, "payico#");
        m.take_pack = C<label>(m.getDialog, "take!");
        m.enterCode = N(m.transform, "enterCode~");
        m.codeField = N(m.enterCode, "code~").gameObject.AddComponent<InputField>();
        m.codesendlab = C<label>(m.enterCode, "ok!");
        m.sendDialog = N(m.transform, "sendDialog~");
        m.sendWindow = C<RawImage>(m.sendDialog, "zone@");
        m.sendtext = C<Text>(m.sendDialog, "text");
        m.send = C<label>(m.sendDialog, "send!");
        m.sendlabtext = C<Text>(m.sendDialog, "send!/text");
        // The get, code and send sub-dialogs start hidden. The dialog's buttons open them.
        foreach (var t in new[] { m.getDialog, m.enterCode, m.sendDialog }) t.gameObject.SetActive(false);
    }

    // A RAM stick for sale: an item prefab with its wear and Ibay prices.
    static void Part(int id)
    {
        var item = GameScene.Item(id);
        // A TechnicItem with no materials carries the wear that the fines test sets.
        item.gameObject.AddComponent<TechnicItem>().mats = new Material[0];
        var ram = item.gameObject.AddComponent<Ram>();
        ram.mName = "ram" + id;
        // normalPrice 100 gives the "100$" default in an advert, and the limit of twice it refuses
        // 201. minPrice is 10.
        ram.normalPrice = 100;
        ram.minPrice = 10;
    }

    static T Window<T>(Transform windows, string name) where T : Component
    {
        var t = N(windows, name + "~");
        t.gameObject.SetActive(false);
        // The existing component is reused where there is one. For RectTransform, N has already
        // given the object one.
        return t.GetComponent<T>() ?? t.gameObject.AddComponent<T>();
    }

    // A row template (inactive) with its graphic mark and its children, as N makes them.
    internal static GameObject Pref(Transform parent, string mark, params string[] children)
    {
        // The mark is appended to "row", so it decides the row's own graphic through N.
        var row = N(parent, "row" + mark);
        foreach (var c in children)
            if (c == "rating*") Rating(row);
            else N(row, c);
        row.gameObject.SetActive(false);
        return row.gameObject;
    }

    // The star rating widget: five star images and the number.
    internal static Transform Rating(Transform parent)
    {
        // Makes rating/stars/s0 to s4 as images, then the number as a Text.
        for (int i = 0; i < 5; i++) N(parent, "rating~/stars~/s" + i + "#");
        N(parent, "rating~/number");
        return parent.Find("rating");
    }

    /// <summary>
    /// Returns the component of type T on the object at the path, so T should be one that the
    /// path's mark adds.
    /// </summary>
    internal static T C<T>(Transform parent, string path) where T : Component => N(parent, path).GetComponent<T>();

    // Finds or makes the path of UI objects under parent; the last one gets the graphic its mark
    // names: '!' Image + label, '$' Text + label, '%' RawImage + Rawlabel, '@' RawImage, '#' Image,
    // '~' none; no mark, a Text.
    internal static Transform N(Transform parent, string path)
    {
        var t = parent;
        var parts = path.Split('/');
        for (int i = 0; i < parts.Length; i++)
        {
            string part = parts[i];
            // The last character is a mark only if it is one of the six. Otherwise the whole part
            // is the name and 'T' means Text.
            char mark = "!$%@#~".IndexOf(part[^1]) >= 0 ? part[^1] : 'T';
            string name = mark == 'T' ? part : part[..^1];
            // A child that already exists is reused as it is, so marks on later calls add nothing
            // to it. For "lowpanel~/finder!/i#", "lowpanel" gets no graphic, "finder" an Image and
            // a label, and "i" an Image.
            var next = t.Find(name);
            if (next == null)
            {
                next = new GameObject(name, typeof(RectTransform)).transform;
                // SetParent with false keeps the new object's local values under its parent.
                next.SetParent(t, false);
                var go = next.gameObject;
                if (mark == '!' || mark == '#') go.AddComponent<Image>();
                if (mark == 'T' || mark == '$') go.AddComponent<Text>();
                if (mark == '%' || mark == '@') go.AddComponent<RawImage>();
                if (mark == '!' || mark == '$') go.AddComponent<label>();
                if (mark == '%')
                {
                    // Its events are serialized fields, which the scene data holds.
                    var raw = go.AddComponent<Rawlabel>();
                    raw.OnClick = new UnityEvent(); raw.enter = new UnityEvent(); raw.up = new UnityEvent(); raw.ondisable = new UnityEvent();
                }
            }
            // Descends one level, so the next path part is created under this one.
            t = next;
        }
        return t;
    }
}
