/*
 * Runs an in-menu shop where the player pages through seven play modes and, within each, through
 * that mode's items, shown by enabling one item GameObject and filling name, description and price
 * text from parallel inspector arrays indexed by the same position. Ownership is kept in
 * PlayerPrefs under each item GameObject's name: 1 means bought and in use, 2 means bought but not
 * in use, and anything else (including the 0 returned for a missing key) means not bought. Start
 * shows the first item of mode 0. The two selector handlers swap the shown item and refresh the
 * buy button from its stored state. BuyPressed toggles use or performs a purchase, sending an
 * analytics event, clearing the in-use flag on the item's siblings through
 * DisableAllRelativeItems, and starting a coroutine that deducts the price from the stored "money"
 * and counts the menu's money text down one per frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class ShopManager : MonoBehaviour
{
    /// <summary>
    /// Taken from the parent transform in Start; supplies the mode names used for wrapping, the
    /// camera transform, the money label and the return-to-menu call.
    /// </summary>
    private MenuManager _menuManager;
    /// <summary>
    /// Sound effects by index: 2 is played for every navigation and toggle press, 0 when a purchase
    /// is refused for lack of money, and 1 on a successful purchase.
    /// </summary>
    public AudioClip[] _clips;

    private AudioSource _audioSource;

    // Items
    [Header("Items")]
    public GameObject[] _tornadoModeItems;
    /// <summary>
    /// Each mode's item, name, description and price arrays are read with the same index, so they
    /// must have equal lengths and matching order; the selectors only bound the index by the items
    /// array.
    /// </summary>
    public GameObject[] _swordModeItems;
    public GameObject[] _snowballsModeItems;
    public GameObject[] _carWarsModeItems;
    public GameObject[] _trapModeItems;
    public GameObject[] _teleportModeItems;
    public GameObject[] _footballModeItems;
    [Header("Items Name")]
    public string[] _tornadoModeItemsName;
    public string[] _swordModeItemsName;
    public string[] _snowballsModeItemsName;
    public string[] _carWarsModeItemsName;
    public string[] _trapModeItemsName;
    /// <summary>
    /// The teleport and football name arrays use the singular "ItemName" spelling, which the switch
    /// statements below refer to as written.
    /// </summary>
    public string[] _teleportModeItemName;
    public string[] _footballModeItemName;
    [Header("Items Description")]
    public string[] _tornadoModeItemsDescription;
    public string[] _swordModeItemsDescription;
    public string[] _snowballsModeItemsDescription;
    public string[] _carWarsModeItemsDescription;
    public string[] _trapModeItemsDescription;
    public string[] _teleportModeItemsDescription;
    public string[] _footballModeItemsDescription;
    [Header("Items Price")]
    public int[] _tornadoModeItemsPrice;
    public int[] _swordModeItemsPrice;
    public int[] _snowballsModeItemsPrice;
    public int[] _carWarsModeItemsPrice;
    public int[] _trapModeItemsPrice;
    public int[] _teleportModeItemsPrice;
    public int[] _footballModeItemsPrice;

    private GameObject _currentActiveItem; // Current Showing Item in Current Mode

    // UI
    private GameObject _shopBG;
    private Text _modeName;
    private Text _itemName;
    private Text _descriptionText;
    private Text _priceText;
    private Button _buyButton;

    /// <summary>
    /// Position within the current mode's arrays; reset to 0 on every mode change and wrapped into
    /// range by OnItemSelectorPressed.
    /// </summary>
    private int _currentItem;
    /// <summary>
    /// Mode index: 0 tornado, 1 sword, 2 snowballs, 3 car wars, 4 trap, 5 teleport, 6 football,
    /// matching the switch cases in both selector handlers.
    /// </summary>
    private int _currentItemMode;

    /// <summary>
    /// Holds the running money countdown so a second purchase made mid-animation can stop it and
    /// restart from the stored balance.
    /// </summary>
    private Coroutine _coroutine; // This coroutine using for wait to finish decreasing coin
    
    void Start()
    {
        // Expects an AudioSource on this same GameObject and a MenuManager on its parent; both are
        // used by every handler.
        _audioSource = GetComponent<AudioSource>();
        _menuManager = transform.parent.GetComponent<MenuManager>();
        // These GameObject.Find lookups run before ShopBG is deactivated, since Find only returns
        // active objects; moving the SetActive(false) above them would make every lookup fail.
        _modeName = GameObject.Find("ShopBG/ModeBG/ModeName").GetComponent<Text>();
        _itemName = GameObject.Find("ShopBG/ItemBG/ItemName").GetComponent<Text>();
        _descriptionText = GameObject.Find("ShopBG/ItemBG/ItemName/DescriptBG/Description").GetComponent<Text>();
        _priceText = GameObject.Find("ShopBG/ModeBG/ItemZone/Price").GetComponent<Text>();
        _buyButton = GameObject.Find("ShopBG/ItemBG/ItemName/DescriptBG/Description/BuyButton").GetComponent<Button>();
        _shopBG = GameObject.Find("ShopBG");

        // Set default state for disabled
        _shopBG.SetActive(false);

        // _currentItem is still its default 0 here, so the shop opens on the first tornado item.
        _currentActiveItem = _tornadoModeItems[_currentItem];
        _itemName.text = _tornadoModeItemsName[_currentItem];
        _descriptionText.text = _tornadoModeItemsDescription[_currentItem];
        _priceText.text = _tornadoModeItemsPrice[_currentItem].ToString();

        // Set state for active item
        _currentActiveItem.SetActive(true);
        // Same three-way state display as in both selector handlers: red "NOT USE" for an item in
        // use, green "USE" for an owned idle item, and green "BUY IT" with the numeric price left
        // in place for an unowned one.
        if (PlayerPrefs.GetInt(_currentActiveItem.name) == 1) // Buyed, Enabled
        {
            _priceText.text = "PAID";
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "NOT USE";
            _buyButton.GetComponent<Image>().color = new Color(0.8f, 0, 0, 1);
        }
        else if (PlayerPrefs.GetInt(_currentActiveItem.name) == 2) // Buyed, Not Enabled
        {
            _priceText.text = "PAID";
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "USE";
            _buyButton.GetComponent<Image>().color = new Color(0, 0.8f, 0, 1);
        }
        else // Not Buyed, Not Enabled
        {
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "BUY IT";
            _buyButton.GetComponent<Image>().color = new Color(0, 0.8f, 0, 1);
        }
    }

    public void OnModeSelectorPressed(int btnID)
    {
        // Button 0 steps backward and any other id steps forward.
        _audioSource.PlayOneShot(_clips[2]);
        
        bool forward = (btnID == 0) ? false : true;
        _currentItemMode += forward ? 1 : -1;

        // Wraps with the length of the MenuManager's mode name list, so with seven names stepping
        // forward from 6 gives 0 and stepping back from 0 gives 6.
        if(_currentItemMode > _menuManager._playModeNames.Length - 1)
        {
            _currentItemMode = 0;
        }
        else if(_currentItemMode < 0)
        {
            _currentItemMode = _menuManager._playModeNames.Length - 1;
        }
        // Item index is reset to 0 so that each newly selected mode starts on its first item.
        _modeName.text = _menuManager._playModeNames[_currentItemMode]; // Change the text
       
       
        // Set default values
        _currentItem = 0;

        // The previous item is hidden before the new one is chosen so only one item model is
        // visible at a time.
        if (_currentActiveItem != null)
        {
            _currentActiveItem.SetActive(false); // Disable current viewing item
        }        
        
        // Each case points the shared fields at the first entry of that mode's arrays; the price
        // text is written as a number here and replaced with "PAID" below if the item is owned.
        switch(_currentItemMode)
        {
            case 0:
                _currentActiveItem = _tornadoModeItems[_currentItem];
                _itemName.text = _tornadoModeItemsName[_currentItem];
                _descriptionText.text = _tornadoModeItemsDescription[_currentItem];
                _priceText.text = _tornadoModeItemsPrice[_currentItem].ToString();
                break;
            case 1:
                _currentActiveItem = _swordModeItems[_currentItem];
                _itemName.text = _swordModeItemsName[_currentItem];
                _descriptionText.text = _swordModeItemsDescription[_currentItem];
                _priceText.text = _swordModeItemsPrice[_currentItem].ToString();
                break;
            case 2:
                _currentActiveItem = _snowballsModeItems[_currentItem];
                _itemName.text = _snowballsModeItemsName[_currentItem];
                _descriptionText.text = _snowballsModeItemsDescription[_currentItem];
                _priceText.text = _snowballsModeItemsPrice[_currentItem].ToString();
                break;
            case 3:
                _currentActiveItem = _carWarsModeItems[_currentItem];
                _itemName.text = _carWarsModeItemsName[_currentItem];
                _descriptionText.text = _carWarsModeItemsDescription[_currentItem];
                _priceText.text = _carWarsModeItemsPrice[_currentItem].ToString();
                break;
            case 4:
                _currentActiveItem = _trapModeItems[_currentItem];
                _itemName.text = _trapModeItemsName[_currentItem];
                _descriptionText.text = _trapModeItemsDescription[_currentItem];
                _priceText.text = _trapModeItemsPrice[_currentItem].ToString();
                break;
            case 5:
                _currentActiveItem = _teleportModeItems[_currentItem];
                _itemName.text = _teleportModeItemName[_currentItem];
                _descriptionText.text = _teleportModeItemsDescription[_currentItem];
                _priceText.text = _teleportModeItemsPrice[_currentItem].ToString();
                break;
            case 6:
                _currentActiveItem = _footballModeItems[_currentItem];
                _itemName.text = _footballModeItemName[_currentItem];
                _descriptionText.text = _footballModeItemsDescription[_currentItem];
                _priceText.text = _footballModeItemsPrice[_currentItem].ToString();
                break;

        }

        // The price text left numeric by the "BUY IT" branch is what BuyPressed later parses as
        // the cost.
        _currentActiveItem.SetActive(true);
        if (PlayerPrefs.GetInt(_currentActiveItem.name) == 1) // Buyed, Enabled
        {
            _priceText.text = "PAID";
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "NOT USE";
            _buyButton.GetComponent<Image>().color = new Color(0.8f, 0, 0, 1);
        }
        else if (PlayerPrefs.GetInt(_currentActiveItem.name) == 2) // Buyed, Not Enabled
        {
            _priceText.text = "PAID";
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "USE";
            _buyButton.GetComponent<Image>().color = new Color(0, 0.8f, 0, 1);
        }
        else // Not Buyed, Not Enabled
        {
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "BUY IT";
            _buyButton.GetComponent<Image>().color = new Color(0, 0.8f, 0, 1);
        }
    }

    public void OnItemSelectorPressed(int btnID) // Change Item
    {
        // Wrapping happens per mode inside the switch because each mode's item array can have a
        // different length.
        _audioSource.PlayOneShot(_clips[2]);
        
        bool forward = (btnID == 0) ? false : true;
        // The index may step outside the array here; each case below clamps it before indexing.
        // For example, with 3 items, forward from 2 gives 3, which wraps to 0, and backward from 0
        // gives -1, which wraps to 2.
        _currentItem += forward ? 1 : -1;

        // Disable current viewing item
        if (_currentActiveItem != null)
        {
            _currentActiveItem.SetActive(false);
        }


        // If there is no matching case, the item hidden above stays the current one and is
        // re-enabled by the SetActive(true) below.
        switch (_currentItemMode)
        {
            // This structures are same, delete double code is not important :)
            case 0:
                if (_currentItem > _tornadoModeItems.Length - 1)
                {
                    _currentItem = 0;
                }
                else if (_currentItem < 0)
                {
                    _currentItem = _tornadoModeItems.Length - 1;
                }
                _currentActiveItem = _tornadoModeItems[_currentItem];
                _itemName.text = _tornadoModeItemsName[_currentItem];
                _descriptionText.text = _tornadoModeItemsDescription[_currentItem];
                _priceText.text = _tornadoModeItemsPrice[_currentItem].ToString();
                break;
            case 1:
                if (_currentItem > _swordModeItems.Length - 1)
                {
                    _currentItem = 0;
                }
                else if (_currentItem < 0)
                {
                    _currentItem = _swordModeItems.Length - 1;
                }
                _currentActiveItem = _swordModeItems[_currentItem];
                _itemName.text = _swordModeItemsName[_currentItem];
                _descriptionText.text = _swordModeItemsDescription[_currentItem];
                _priceText.text = _swordModeItemsPrice[_currentItem].ToString();
                break;
            case 2:
                if (_currentItem > _snowballsModeItems.Length - 1)
                {
                    _currentItem = 0;
                }
                else if (_currentItem < 0)
                {
                    _currentItem = _snowballsModeItems.Length - 1;
                }
                _currentActiveItem = _snowballsModeItems[_currentItem];
                _itemName.text = _snowballsModeItemsName[_currentItem];
                _descriptionText.text = _snowballsModeItemsDescription[_currentItem];
                _priceText.text = _snowballsModeItemsPrice[_currentItem].ToString();
                break;
            case 3:
                if (_currentItem > _carWarsModeItems.Length - 1)
                {
                    _currentItem = 0;
                }
                else if (_currentItem < 0)
                {
                    _currentItem = _carWarsModeItems.Length - 1;
                }
                _currentActiveItem = _carWarsModeItems[_currentItem];
                _itemName.text = _carWarsModeItemsName[_currentItem];
                _descriptionText.text = _carWarsModeItemsDescription[_currentItem];
                _priceText.text = _carWarsModeItemsPrice[_currentItem].ToString();
                break;
            case 4:
                if (_currentItem > _trapModeItems.Length - 1)
                {
                    _currentItem = 0;
                }
                else if (_currentItem < 0)
                {
                    _currentItem = _trapModeItems.Length - 1;
                }
                _currentActiveItem = _trapModeItems[_currentItem];
                _itemName.text = _trapModeItemsName[_currentItem];
                _descriptionText.text = _trapModeItemsDescription[_currentItem];
                _priceText.text = _trapModeItemsPrice[_currentItem].ToString();
                break;
            case 5:
                if (_currentItem > _teleportModeItems.Length - 1)
                {
                    _currentItem = 0;
                }
                else if (_currentItem < 0)
                {
                    _currentItem = _teleportModeItems.Length - 1;
                }
                _currentActiveItem = _teleportModeItems[_currentItem];
                _itemName.text = _teleportModeItemName[_currentItem];
                _descriptionText.text = _teleportModeItemsDescription[_currentItem];
                _priceText.text = _teleportModeItemsPrice[_currentItem].ToString();
                break;
            case 6:
                if (_currentItem > _footballModeItems.Length - 1)
                {
                    _currentItem = 0;
                }
                else if (_currentItem < 0)
                {
                    _currentItem = _footballModeItems.Length - 1;
                }
                _currentActiveItem = _footballModeItems[_currentItem];
                _itemName.text = _footballModeItemName[_currentItem];
                _descriptionText.text = _footballModeItemsDescription[_currentItem];
                _priceText.text = _footballModeItemsPrice[_currentItem].ToString();
                break;

        }

        // Set state for active item
        _currentActiveItem.SetActive(true);
        // Refreshes the price, label and colour from the stored state of the newly shown item,
        // exactly as on a mode change.
        if (PlayerPrefs.GetInt(_currentActiveItem.name) == 1) // Buyed, Enabled
        {
            _priceText.text = "PAID";
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "NOT USE";
            _buyButton.GetComponent<Image>().color = new Color(0.8f, 0, 0, 1);
        }
        else if (PlayerPrefs.GetInt(_currentActiveItem.name) == 2) // Buyed, Not Enabled
        {
            _priceText.text = "PAID";
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "USE";
            _buyButton.GetComponent<Image>().color = new Color(0, 0.8f, 0, 1);
        }
        else // Not Buyed, Not Enabled
        {
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "BUY IT";
            _buyButton.GetComponent<Image>().color = new Color(0, 0.8f, 0, 1);
        }
    }


    /// <summary>
    /// Hides the shop panel, puts the MenuManager camera back at a fixed position and angle, then
    /// hands control to the main menu.
    /// </summary>
    public void BackToMenu()
    {
        _audioSource.PlayOneShot(_clips[2]);

        _shopBG.SetActive(false);

        _menuManager._cameraTransform.position = new Vector3(2, 11, -5);
        _menuManager._cameraTransform.eulerAngles = new Vector3(80, -90, 0);

        _menuManager.ToMainMenu();
    }


    /// <summary>
    /// Acts on the stored state of the item currently shown, so it relies on _currentActiveItem
    /// having been set by Start or a selector.
    /// </summary>
    public void BuyPressed() // Buy Button Event Script
    {
        // If Key is in shop / Bought and using
        if (PlayerPrefs.GetInt(_currentActiveItem.name) == 1)
        {
            _audioSource.PlayOneShot(_clips[2]);
            PlayerPrefs.SetInt(_currentActiveItem.name, 2);
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "USE";
            _buyButton.GetComponent<Image>().color = new Color(0, 0.8f, 0, 1);
        }
        // If Key is in Shop / Bought and not using
        else if (PlayerPrefs.GetInt(_currentActiveItem.name) == 2)
        {
            _audioSource.PlayOneShot(_clips[2]);
            // Siblings are cleared before this item is set to 1, so that afterwards it is the only
            // item in its group marked as in use.
            DisableAllRelativeItems();
            PlayerPrefs.SetInt(_currentActiveItem.name, 1);
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "NOT USE";
            _buyButton.GetComponent<Image>().color = new Color(0.8f, 0, 0, 1);
        }
        // If key is not in Shop / Not Bought and not enough money
        else if (PlayerPrefs.GetInt("money") < int.Parse(_priceText.text))
        {
            _audioSource.PlayOneShot(_clips[0]);
        }
        else
        {
            // Sending Analytic, which item was bought? and money before buy
            string eventName = "Shop Purchases";
            // The analytics payload records the item's GameObject name and the balance read before
            // any deduction.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Item Name", _currentActiveItem.name);
            dic.Add("Money Before Pay", PlayerPrefs.GetInt("money"));
            Analytics.CustomEvent(eventName, dic);

            // This next lines is decreasing coin animation script

            _audioSource.PlayOneShot(_clips[1]);
            // The item is marked as bought and in use right away; the balance itself is deducted
            // inside WaitForMoneyCash.
            DisableAllRelativeItems();
            PlayerPrefs.SetInt(_currentActiveItem.name, 1);
            _buyButton.transform.Find("Text").GetComponent<Text>().text = "NOT USE";
            _buyButton.GetComponent<Image>().color = new Color(0.8f, 0, 0, 1);

            // If a countdown is still running, it is stopped and the label is jumped to the stored
            // balance before a new countdown starts. The stored value is already correct because
            // each coroutine deducts before its first yield.
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
                _menuManager._moneyText.text = PlayerPrefs.GetInt("money").ToString();
                // StartCoroutine runs WaitForMoneyCash up to its first yield at once, so the price
                // is parsed and deducted here, before the price text becomes "PAID".
                _coroutine = StartCoroutine(WaitForMoneyCash());
            }
            else
            {
                _coroutine = StartCoroutine(WaitForMoneyCash());
            }
        }
    }

    /// <summary>
    /// Uses the last space-separated word of the current item's name to pick a mode group, e.g.
    /// "Golden Sword" gives "Sword". Every item in that group marked 1 becomes 2. Unowned items
    /// stay unowned, and a last word matching no case changes nothing.
    /// </summary>
    private void DisableAllRelativeItems()
    {
        // All Codes same, not important duplicate :)
        string[] objName = _currentActiveItem.name.Split(' ');

        // Uses the last element so that names with several words still resolve; a name with no
        // spaces is compared as a whole.
        switch (objName[objName.Length-1])
        {
            case "Sword":
                for(int i = 0; i < _swordModeItems.Length; i++) 
                {
                    // Owned idle items (2) and unowned items are left as they are, so this can
                    // never grant an item.
                    if(PlayerPrefs.GetInt(_swordModeItems[i].name) == 1) // Buyed, Enabled
                    {
                        PlayerPrefs.SetInt(_swordModeItems[i].name, 2);
                    }
                }
                break;
            case "Tornado":
                for (int i = 0; i < _tornadoModeItems.Length; i++)
                {
                    if (PlayerPrefs.GetInt(_tornadoModeItems[i].name) == 1) // Buyed, Enabled
                    {
                        PlayerPrefs.SetInt(_tornadoModeItems[i].name, 2);
                    }
                }
                break;
            case "Snowballs":
                for (int i = 0; i < _snowballsModeItems.Length; i++)
                {
                    if (PlayerPrefs.GetInt(_snowballsModeItems[i].name) == 1) // Buyed, Enabled
                    {
                        PlayerPrefs.SetInt(_snowballsModeItems[i].name, 2);
                    }
                }
                break;
            case "CarWars":
                for (int i = 0; i < _carWarsModeItems.Length; i++)
                {
                    if (PlayerPrefs.GetInt(_carWarsModeItems[i].name) == 1) // Buyed, Enabled
                    {
                        PlayerPrefs.SetInt(_carWarsModeItems[i].name, 2);
                    }
                }
                break;
            case "Trap":
                for (int i = 0; i < _trapModeItems.Length; i++)
                {
                    if (PlayerPrefs.GetInt(_trapModeItems[i].name) == 1) // Buyed, Enabled
                    {
                        PlayerPrefs.SetInt(_trapModeItems[i].name, 2);
                    }
                }
                break;
            case "Teleport":
                for (int i = 0; i < _teleportModeItems.Length; i++)
                {
                    if (PlayerPrefs.GetInt(_teleportModeItems[i].name) == 1) // Buyed, Enabled
                    {
                        PlayerPrefs.SetInt(_teleportModeItems[i].name, 2);
                    }
                }
                break;
            case "Football":
                for (int i = 0; i < _footballModeItems.Length; i++)
                {
                    if (PlayerPrefs.GetInt(_footballModeItems[i].name) == 1) // Buyed, Enabled
                    {
                        PlayerPrefs.SetInt(_footballModeItems[i].name, 2);
                    }
                }
                break;
        }

    }

    /// <summary>
    /// Deducts the current item's price from the stored balance at once, then animates the menu's
    /// money label down to the new value, one unit per frame.
    /// </summary>
    private IEnumerator WaitForMoneyCash()
    {
        // The balance is captured before the deduction and used as the starting point of the
        // displayed countdown.
        var money = PlayerPrefs.GetInt("money");
        // Parses the price text before the next line replaces it with "PAID"; reversing these two
        // lines would make the parse fail.
        PlayerPrefs.SetInt("money", PlayerPrefs.GetInt("money") - int.Parse(_priceText.text));
        _priceText.text = "PAID";
        // Example: a balance of 500 and a price of 120 store 380, then the label shows 499, 498
        // and so on down to 380 over 120 frames.
        while (money > PlayerPrefs.GetInt("money"))
        {
            money--;
            _menuManager._moneyText.text = money.ToString();
            yield return null;
        }
        // Sets the label to the stored balance once the loop ends.
        _menuManager._moneyText.text = PlayerPrefs.GetInt("money").ToString();
    }
}
