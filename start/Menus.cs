using UnityEngine;

/// <summary>
/// The main menu's screens: the garage, the upgrades and the options, wired to their handlers.
/// The "Main Menu Panel" gets the buttons to the garage and the options, and the "News List", a
/// list that the server fills through ListHandler.
/// </summary>
public static class Menus
{
    public static void Build(UIPanelManager menus, GameController controller)
    {
        MenuPrefabs.Register();
        Transform ui = menus.transform.parent;
        Transform main = controller.mainMenuPanel.transform;

        UIPanel options = BuildOptions(menus, ui);
        Ui.Button("Options Button", main, 300f, -250f, "OPTIONS", () => menus.BringIn(options));
        BuildGarage(menus, ui, controller, options);

        // The news the server sends (ListData with listName "News List") go after its header.
        MenuScrollList news = List("News List", main, 0f, 20f, 500f, 300f);
        news.AddItem(MenuPrefabs.ListItem("News Header", "NEWS"));
    }

    static MenuScrollList List(string name, Transform parent, float x, float y, float w, float h)
    {
        MenuScrollList list = Ui.Add<MenuScrollList>(name, parent);
        list.transform.localPosition = new Vector3(x, y, 0f);
        list.viewableArea = new Vector2(w, h);
        list.renderCamera = Ui.camera;
        return list;
    }

    /// <summary>
    /// The option rows come from OptionsUI, which sits beside the panels so that it applies the
    /// saved options when the level starts; the panel holds its list and the page buttons.
    /// </summary>
    static UIPanel BuildOptions(UIPanelManager menus, Transform ui)
    {
        UIPanel panel = Ui.Panel("Options Panel", menus);
        Transform p = panel.transform;
        OptionsUI optionsUI = Ui.Add<OptionsUI>("Options", ui);
        optionsUI.scrollList = List("Options List", p, 0f, 40f, 500f, 400f);
        Ui.Button("Credits Button", p, -320f, -220f, "CREDITS", optionsUI, "CreditsButtonPressed");
        Ui.Button("Privacy Policy Button", p, -160f, -220f, "PRIVACY POLICY", optionsUI, "PrivacyPolicyButtonPressed");
        Ui.Button("EULA Button", p, 0f, -220f, "EULA", optionsUI, "EULAButtonPressed");
        Ui.Button("Help Button", p, 160f, -220f, "HELP", optionsUI, "HelpButtonPressed");
        Ui.Button("Feedback Button", p, 320f, -220f, "FEEDBACK", optionsUI, "FeedbackButtonPressed");
        Ui.Button("Back Button", p, -380f, -280f, "BACK", menus, "MoveBack");
        return panel;
    }

    /// <summary>
    /// The garage's stand, camera and tanks lie outside the menus, so that the menus and the garage
    /// are shown apart; the server adds each TankInfo under "Garage Tanks", whose list manager then
    /// moves it onto the stand. Its panel shows the current tank; the upgrade panel its upgrades.
    /// </summary>
    static void BuildGarage(UIPanelManager menus, Transform ui, GameController controller, UIPanel options)
    {
        GameObject root = Ui.Node("Garage", ui);
        root.transform.localPosition = new Vector3(0f, -5000f, 0f);
        GarageView view = root.AddComponent<GarageView>();
        view.garageCamera = Ui.Add<Camera>("Garage Camera", root.transform);
        view.garageCamera.transform.localPosition = new Vector3(0f, 2f, -6f);
        view.garageCamera.transform.LookAt(root.transform.position + Vector3.up * 0.5f);
        view.garageCamera.enabled = false;
        GarageTanksListManager list = Ui.Add<GarageTanksListManager>("Garage Tanks", root.transform);
        view.listManager = list;
        list.garageStand = Ui.Node("Garage Stand", list.transform);
        list.tankContainer = Ui.Node("Tank Container", list.transform);

        UIPanel panel = Ui.Panel("Garage Panel", menus);
        Transform p = panel.transform;
        Ui.Button("Garage Button", controller.mainMenuPanel.transform, -300f, -250f, "GARAGE", () => { menus.BringIn(panel); view.Show(); });
        list.tankNameLabel = Ui.Label("Tank Name Label", p, 0f, 200f);
        list.tankCostLabel = Ui.Label("Tank Cost Label", p, 0f, 160f);
        list.moveLeftButton = Ui.Button("Left Button", p, -400f, 0f, "<", list, "MoveTanksLeft");
        list.moveRightButton = Ui.Button("Right Button", p, 400f, 0f, ">", list, "MoveTanksRight");
        list.actionButton = Ui.Button("Action Button", p, 200f, -250f, "", list, "");
        list.playButton = Ui.Button("Garage Play Button", p, -200f, -250f, "PLAY", () => Leave(menus, view));
        list.settingsButton = Ui.Button("Settings Button", p, 380f, 280f, "OPTIONS", () => menus.BringIn(options));
        Ui.Button("Back Button", p, -380f, -280f, "BACK", () => Leave(menus, view));

        UIPanel upgrades = Ui.Panel("Upgrade Panel", menus);
        controller.upgradePanel = upgrades;
        Transform u = upgrades.transform;
        for (int i = 0; i < TankInfo.UPGRADE_COUNT; i++)
        {
            float y = 180f - 100f * i;
            string n = "Upgrade " + (i + 1);
            list.upgradeBackground[i] = Ui.Button(n + " Background", u, 0f, y, "", null, null);
            list.upgradeBackground[i].transform.localPosition = new Vector3(0f, y, 1f);
            list.upgradeBackground[i].Setup(760f, 90f);
            list.upgradeNameLabel[i] = Ui.Label(n + " Name Label", u, -220f, y + 15f);
            list.upgradeLevelBar[i] = Ui.Bar(n + " Level Bar", u, -220f, y - 20f, 300f, 12f);
            list.upgradeCostLabel[i] = Ui.Label(n + " Cost Label", u, 80f, y);
            list.upgradeButton[i] = Ui.Button(n + " Button", u, 280f, y, "UPGRADE", list, "PurchaseUpgrade" + (i + 1));
        }
        Ui.Button("Back Button", u, -380f, -280f, "BACK", menus, "MoveBack");
    }

    static void Leave(UIPanelManager menus, GarageView view)
    {
        view.Hide();
        menus.MoveBack();
    }
}
