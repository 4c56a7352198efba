/*
 * Drives the main-menu shop through the test host and checks the results in PlayerPrefs, in UI
 * texts and in analytics, audio and debug output. Each test starts with Fresh.Run, presses buttons
 * by path and reads back labels, prices and saved values. Per-item PlayerPrefs values hold
 * ownership: 0 shows "BUY IT", and the values 1 and 2 show "PAID" with the labels "NOT USE" and
 * "USE". The last test covers remove-ads purchasing, from an uninitialized purchaser through a
 * direct ProcessPurchase call.
 */
using System.Linq;
using CompleteProject;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// Read afresh on each access, so the asserts see the text as it stands after the last press.
    /// </summary>
    static string Label => Fresh.Find<Text>("BuyButton/Text").text;
    static string Price => Fresh.Find<Text>("ShopBG/ModeBG/ItemZone/Price").text;
    static string Money => Fresh.Find<Text>("MoneyBG/Money").text;

    static void OpenShop()
    {
        Fresh.Click("Shop Button");
        // The shop is still hidden at 0.3 seconds after the click and shown by 0.8, so one second
        // is enough.
        Host.Wait(1);
    }

    /// <summary>The shop on the Sword items: Axe 30, Spade 40, Saw 60.</summary>
    static void OpenSwordItems()
    {
        OpenShop();
        Fresh.Press("ShopBG/ModeBG/ModeRight");
    }

    [Fact]
    public void OpenAndBrowseModesAndItemsWithWrap()
    {
        Fresh.Run();
        // Set after Fresh.Run and before the shop opens, so browsing shows Spade as "USE" and Saw
        // as "NOT USE".
        PlayerPrefs.SetInt("Spade Sword", 2);
        PlayerPrefs.SetInt("Saw Sword", 1);
        Fresh.Click("Shop Button");
        Host.Wait(0.3f);
        Assert.Null(GameObject.Find("ShopBG"));
        Host.Wait(0.5f);
        Assert.Equal("shop", Fresh.Menu._menuName);
        Assert.Equal(new Vector3(-33, 1, -34), GameObject.Find("MenuCamera").transform.position);
        Assert.Equal("Drunk Viking", Fresh.Find<Text>("ShopBG/ItemBG/ItemName").text);
        Assert.Equal("100", Price);
        Assert.Equal("BUY IT", Label);
        Assert.NotNull(GameObject.Find("Drunk Viking Tornado"));

        Fresh.Press("ShopBG/ModeBG/ModeRight");
        Assert.Equal("Sword Mode", Fresh.Find<Text>("ShopBG/ModeBG/ModeName").text);
        Assert.Null(GameObject.Find("Drunk Viking Tornado"));
        Assert.NotNull(GameObject.Find("Axe Sword"));
        Assert.Equal("An axe instead of a sword.", Fresh.Find<Text>("DescriptBG/Description").text);
        // Items go Axe, Spade, Saw; the third press wraps from Saw back to Axe, and ItemLeft from
        // Axe wraps to Saw.
        Fresh.Press("ShopBG/ItemBG/ItemRight");
        Assert.Equal(("PAID", "USE"), (Price, Label));
        Fresh.Press("ShopBG/ItemBG/ItemRight");
        Assert.Equal(("PAID", "NOT USE"), (Price, Label));
        Fresh.Press("ShopBG/ItemBG/ItemRight");
        Assert.NotNull(GameObject.Find("Axe Sword"));
        Assert.Null(GameObject.Find("Saw Sword"));
        Fresh.Press("ShopBG/ItemBG/ItemLeft");
        Assert.Equal("Saw", Fresh.Find<Text>("ShopBG/ItemBG/ItemName").text);

        // From Sword Mode, the first press returns to the first mode and the second wraps to the
        // last, Football Mode.
        Fresh.Press("ShopBG/ModeBG/ModeLeft");
        Fresh.Press("ShopBG/ModeBG/ModeLeft");
        Assert.Equal("Football Mode", Fresh.Find<Text>("ShopBG/ModeBG/ModeName").text);
        Assert.Equal("Shadow Flux", Fresh.Find<Text>("ShopBG/ItemBG/ItemName").text);
        Assert.Equal("90", Price);
    }

    [Fact]
    public void BuyPaysCountsDownAndMarksTheItemInUseOrPlaysTheErrorWithoutCoins()
    {
        Fresh.Run();
        PlayerPrefs.SetInt("Saw Sword", 1);
        OpenSwordItems();
        Fresh.Press("BuyButton");
        // Starting money is 50, as the analytics parameter shows: 50 minus the Axe's 30 leaves 20.
        Assert.Equal(20, PlayerPrefs.GetInt("money"));
        Assert.Equal(("PAID", "NOT USE"), (Price, Label));
        Assert.Equal(new Color(0.8f, 0, 0, 1), Fresh.Find<Image>("BuyButton").color);
        Assert.Equal(1, PlayerPrefs.GetInt("Axe Sword"));
        Assert.Equal(2, PlayerPrefs.GetInt("Saw Sword"));
        // The displayed money counts down toward the saved value: 48 right after the press, 47
        // after one more frame, and 20 within a second.
        Assert.Equal("48", Money);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal("47", Money);
        Host.Wait(1);
        Assert.Equal("20", Money);
        var purchase = Analytics.Events.Single(e => e.name == "Shop Purchases").parameters;
        Assert.Equal("Axe Sword", purchase["Item Name"]);
        Assert.Equal(50, purchase["Money Before Pay"]);

        // Spade costs 40 but only 20 is left, so the press plays "Error" and changes nothing.
        Fresh.Press("ShopBG/ItemBG/ItemRight");
        AudioSource audio = Fresh.Find<AudioSource>("Shop");
        Fresh.Press("BuyButton");
        Assert.Equal("Error", audio.OneShots.Last().name);
        Assert.Equal((20, 0, "BUY IT", "40"), (PlayerPrefs.GetInt("money"), PlayerPrefs.GetInt("Spade Sword"), Label, Price));

        // With 200, buying Spade saves 160; Saw at 60 then leaves 100.
        PlayerPrefs.SetInt("money", 200);
        Fresh.Press("BuyButton");
        Assert.Equal("198", Money);
        Fresh.Press("ShopBG/ItemBG/ItemRight");
        // Zeroing Saw's value makes it unowned; leaving and returning refreshes the page so Buy
        // charges for it.
        PlayerPrefs.SetInt("Saw Sword", 0);
        Fresh.Press("ShopBG/ItemBG/ItemLeft");
        Fresh.Press("ShopBG/ItemBG/ItemRight");
        Fresh.Press("BuyButton");
        Assert.Equal(100, PlayerPrefs.GetInt("money"));
        // The display is still counting down from 160 toward 100, so three seconds are waited.
        Assert.Equal("158", Money);
        Host.Wait(3);
        Assert.Equal("100", Money);
    }

    [Fact]
    public void BuyOnAnOwnedItemTogglesItsUseAndTurnsTheOthersOfItsModeOff()
    {
        Fresh.Run();
        PlayerPrefs.SetInt("Axe Sword", 1);
        PlayerPrefs.SetInt("Spade Sword", 2);
        OpenSwordItems();
        // Buying an owned item costs nothing: money stays at 50 at the end.
        Fresh.Press("BuyButton");
        Assert.Equal((2, "USE"), (PlayerPrefs.GetInt("Axe Sword"), Label));
        Fresh.Press("ShopBG/ItemBG/ItemRight");
        Fresh.Press("BuyButton");
        Assert.Equal((1, "NOT USE"), (PlayerPrefs.GetInt("Spade Sword"), Label));
        Fresh.Press("ShopBG/ItemBG/ItemLeft");
        Fresh.Press("BuyButton");
        Assert.Equal((1, 2), (PlayerPrefs.GetInt("Axe Sword"), PlayerPrefs.GetInt("Spade Sword")));
        Assert.Equal(50, PlayerPrefs.GetInt("money"));
    }

    [Fact]
    public void BackToMenuHidesTheShopAndPutsTheCameraOverTheMenu()
    {
        Fresh.Run();
        OpenShop();
        Fresh.Press("ShopBG/BackButton");
        Assert.Null(GameObject.Find("ShopBG"));
        Transform camera = GameObject.Find("MenuCamera").transform;
        Assert.Equal((new Vector3(2, 11, -5), new Vector3(80, 270, 0)), (camera.position, camera.eulerAngles));
        Assert.Equal("main", Fresh.Menu._menuName);
    }

    [Fact]
    public void RemoveAdsIsAnsweredUnpaidAndOnlyAProcessedPurchaseMarksIt()
    {
        // A purchaser built before the store initializes logs a failure instead of buying.
        Fresh.Run("No Scene");
        var early = new GameObject("Purchaser").AddComponent<PurchaseManager>();
        early.BuyNonConsumable();
        Assert.Contains("BuyProductID FAIL. Not initialized.", Debug.Lines);

        Fresh.Run();
        Assert.Contains("OnInitialized: PASS", Debug.Lines);
        // The test store answers the remove-ads purchase as failed, so "noads" stays 0 and the
        // banner stays up.
        Fresh.Press("RemoveAdsButton");
        Assert.Contains(Debug.Lines, l => l.StartsWith("OnPurchaseFailed: FAIL. Product: 'noads'"));
        Assert.Equal(0, PlayerPrefs.GetInt("noads"));
        Assert.NotNull(GameObject.Find("AdsBanner"));

        var manager = Fresh.Find<PurchaseManager>("Purchaser");
        manager.ProcessPurchase(new PurchaseEventArgs(new Product("coins", ProductType.Consumable)));
        Assert.Contains("ProcessPurchase: FAIL. Unrecognized product: 'coins'", Debug.Lines);
        // Only a processed "noads" purchase sets the preference to 1 and removes the banner; an
        // unknown product id is logged and ignored.
        Assert.Equal(PurchaseProcessingResult.Complete, manager.ProcessPurchase(new PurchaseEventArgs(new Product("noads", ProductType.NonConsumable))));
        Assert.Equal(1, PlayerPrefs.GetInt("noads"));
        Assert.Null(GameObject.Find("AdsBanner"));
    }
}
