/*
 * Builds a game scene with items 7 and 8 held and the club named "club", changes its money, time
 * of day and player position, and saves it. It then loads the menu, opens its load list and checks
 * the listed name and save time. Clicking that row must bring the game scene back with every
 * changed value and both items.
 */
using System;
using Club.Saves;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// A game saved through SaveManager and loaded back the way the menu (host/'s scene 1) does it.
public class SaveTests : TestBase
{
    [Fact]
    public void ANewGameSavedIsListedByTheMenuAndLoadsBackWithItsValuesAndTheHeldItems()
    {
        using var folder = new GameScene.Folder();
        Scenes.Register();
        GameScene.Register();
        GameScene.Item(7);
        GameScene.Item(8);
        SceneData.SetTransferData(150, new SceneSaveData { name = "club" });
        var scene = GameScene.Build();
        Assert.Equal((400f, 0f), (scene.money.walletmoney.val, scene.money.cardmoney.val));
        Assert.False(scene.day.isNight);
        Assert.Equal(scene.Hold(7), scene.player.GetCurrentItem());
        Assert.Equal(scene.Hold(8), scene.player.GetCurrentItem());
        // Adding to the starting balances gives 400 + 250 = 650 in the wallet and 0 + 70 = 70 on
        // the card, the pair checked after loading.
        scene.money.AddMoney(250, PayType.Wallet);
        scene.money.AddMoney(70, PayType.Card);
        scene.day.SetNight();
        scene.player.transform.position = new Vector3(3, 0, 4);
        scene.saves.Save();

        SceneManager.LoadScene(1);
        EngineLoop.Run(0.2f);
        // The menu root's third child is the button that opens the load list.
        GameScene.Click(GameObject.Find("Canvas/menuRoot").transform.GetChild(2).gameObject);
        var row = GameObject.Find("monitorCanvas/loadGame/list").transform.GetChild(1);
        Assert.Equal("club", row.Find("name").GetComponent<Text>().text);
        // The date text has two lines: the sentence 7200, then a time that must fall within the
        // last minute.
        var date = row.Find("date").GetComponent<Text>().text.Split('\n');
        Assert.Equal(Language.ReadSentence(7200, true), date[0]);
        Assert.InRange(DateTime.Parse(date[1]), DateTime.Now.AddMinutes(-1), DateTime.Now);

        GameScene.Click(row.GetChild(0).gameObject);
        // The click must make SampleScene active within one second.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "SampleScene", 1));
        EngineLoop.Run(1);
        var money = UnityEngine.Object.FindObjectOfType<Money>();
        Assert.Equal((650f, 70f), (money.walletmoney.val, money.cardmoney.val));
        Assert.True(UnityEngine.Object.FindObjectOfType<DayCycle>().isNight);
        var player = UnityEngine.Object.FindObjectOfType<Player>();
        Assert.Equal(new Vector3(3, 0, 4), player.transform.position);
        Assert.Equal(2, player.itemholder.childCount);
        Assert.Equal(8, player.GetCurrentItem().getId);
        // The second held item is kept in the holder but is not active after the load.
        Assert.False(player.itemholder.GetChild(1).gameObject.activeSelf);
        GameScene.AssertNoErrors();
    }
}
