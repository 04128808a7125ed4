/*
 * Drives the ship fitting dialog in the sandbox through scripted input, then checks its texts, the
 * player's grids, the wallet and the ship's state. Each test enters the sandbox from the welcome
 * menu with seed 1, picks a tab if asked, and then drags, clicks and presses. The static helpers
 * look their objects up again on every read, so they follow a new flagship or a closed dialog.
 * Most tests end by asserting that the host recorded no exceptions.
 */
using System.Linq;
using Host;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipHUD.ShipModDialogRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.Utility;
using UnityEngine;
using Xunit;

namespace Tests {
	public class FittingTests : GameTest {
		/// <summary>
		/// Root of the dialog's instantiated hierarchy; Shown and the flagship marker check prefix
		/// their paths with it.
		/// </summary>
		private const string Dialog = "Canvas/Ship Mod Dialog(Clone)/";
		/// <summary>
		/// Read afresh each time, so once a fleet ship is made flagship this returns that ship; the
		/// fleet test keeps the old one in a local for that reason.
		/// </summary>
		private static SpaceShip Player => EntityManagers.Instance.PlayerShip.GetComponent<SpaceShip>();
		/// <summary>
		/// Yields null once the dialog is closed, which the repair test asserts after the second
		/// ShipDialog press.
		/// </summary>
		private static ShipModDialog ModDialog => Object.FindObjectOfType<ShipModDialog>();
		/// <summary>
		/// Found by object name rather than through Player, so it is whichever object is called
		/// PlayerShip at that moment.
		/// </summary>
		private static CreditsHolder Wallet => GameObject.Find("PlayerShip").GetComponent<CreditsHolder>();
		private static string Shown(string path) => Session.Find(Dialog + path).GetComponent<UnityEngine.UI.Text>().text;
		/// <summary>
		/// Sorts by grid name, then row, then column, so the core grid comes before the weapons
		/// grid and rows read left to right, e.g. "Fighter shield@0,1" follows "Fighter comms@4,0".
		/// </summary>
		private static string Fitted(SpaceShip ship) =>
			string.Join(", ", ship.Grids.Components.OrderBy(c => c.GridName).ThenBy(c => c.GridPosition.y).ThenBy(c => c.GridPosition.x)
				.Select(c => $"{c.GuiName}@{c.GridPosition.x},{c.GridPosition.y}"));

		/// <summary>From the welcome menu through the sandbox button and its loading scene: the dialog is open.</summary>
		private void StartSandbox(string tab = null) {
			Start();
			// Lets the welcome menu settle before the sandbox button is clicked.
			Run("wait 1");
			EnterSandbox();
			// The short wait lets the chosen tab draw its contents before any text is read.
			if (tab != null) Run($"click \"Tab panel/{tab}\"", "wait 0.1");
		}

		[Fact]
		public void PartsAreBoughtWithTradeInMovedSwappedSoldAndRefusedWithTheirReasons() {
			StartSandbox("Components");
			Run("click \"Content/Fighter reactor Mk2\"");
			Assert.StartsWith("Fighter reactor Mk2 (compared to Fighter reactor)", Shown("Actions/Description/Text"));
			Assert.Contains("Power generation: 60kW (<color=green>+30kW</color>)", Shown("Actions/Power analysis/Text"));

			// Dropped on the old reactor, the Mk2 replaces it with a trade-in: 1000 - 600 + 100 =
			// 500 credits.
			Run("drag \"Content/Fighter reactor Mk2\" \"Core/Fighter reactor@0,0\"");
			Assert.Equal("Credits: 500", Shown("Credits"));
			Assert.Contains("Power generation: 60kW\n", Shown("Actions/Power analysis/Text"));
			Assert.Contains("Mass: 20t", Shown("Actions/Power analysis/Text"));
			Assert.Equal(20, Player.GetComponent<Rigidbody>().mass);

			// Dropping the shield onto the comms unit swaps the two. Selling the thrusters returns
			// 100 credits, giving 600. The sensor dropped on the grid image moves into the cell
			// the thrusters freed (5,0 to 2,0).
			Run("drag \"Core/Fighter shield@4,0\" \"Core/Fighter comms@0,1\"", "drag \"Core/Fighter thrusters@2,0\" \"Components view/Scroll View/Viewport/Content\"",
				"drag \"Core/Fighter sensor@5,0\" \"Ship Image/Core\"");
			Assert.Equal("Fighter reactor Mk2@0,0, Fighter capacitor@1,0, Fighter sensor@2,0, Fighter warp coil@3,0, Fighter comms@4,0, Fighter shield@0,1, " +
				"Fighter gun@0,0, Fighter gun@1,0", Fitted(Player));
			Assert.Equal("Credits: 600", Shown("Credits"));
			Assert.Contains("Max speed: 0\n", Shown("Actions/Power analysis/Text"));

			// A weapon can't go into the core grid, the sensor has no price at this vendor, and
			// the shield Mk2 costs more than 600; none of these refusals changes the wallet.
			Run("drag \"Weapons/Fighter gun@0,0\" \"Ship Image/Core\"");
			Assert.Equal("You can't drop this here.", Shown("Actions/Description/Text"));
			Run("drag \"Core/Fighter sensor@2,0\" \"Components view/Scroll View/Viewport/Content\"");
			Assert.Equal("You can't sell this here.", Shown("Actions/Description/Text"));
			Run("drag \"Content/Fighter shield Mk2\" \"Ship Image/Core\"");
			Assert.Equal("You can't afford this.", Shown("Actions/Description/Text"));
			Assert.Equal(600, Wallet.Credits);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void MissilesAreBoughtAndSoldByDragWithTheModifiersCountsAndByDoubleClick() {
			StartSandbox("Ammunition");
			const string vendor = "\"Ammunition view/vendor list/Viewport/Content\"", ship = "\"Ammunition view/ship list/Viewport/Content\"";
			string Vipers() => Shown("Ammunition view/ship list/Viewport/Content/Viper VT/Name");
			// Takes the first word of the free-space label and parses it with the invariant
			// culture so the decimal separator does not depend on the machine.
			float Free() => float.Parse(Shown("Ammunition view/Free space").Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
			var free = Free();
			// Two quick clicks act as a double click that sells the ship's whole Viper stock: six
			// units freed, vendor stock up to 106, credits 1000 + 6 × 50 = 1300.
			Run("click \"ship list/Viewport/Content/Viper VT\"", "click \"ship list/Viewport/Content/Viper VT\"");
			Assert.Equal(free + 6, Free());
			Assert.Equal("Viper VT (106)", Shown("Ammunition view/vendor list/Viewport/Content/Viper VT/Name"));
			Assert.Equal("Credits: 1300", Shown("Credits"));

			Run($"drag \"vendor list/Viewport/Content/Viper VT\" {ship}");
			Assert.Equal(("Viper VT (1)", "Credits: 1250", free + 5), (Vipers(), Shown("Credits"), Free()));
			// With Modifier1 held a drag moves ten missiles: 1 becomes 11 and the cost is 500,
			// leaving 750.
			Run("axis Modifier1 1", $"drag \"vendor list/Viewport/Content/Viper VT\" {ship}", "axis Modifier1 0");
			Assert.Equal(("Viper VT (11)", "Credits: 750"), (Vipers(), Shown("Credits")));
			// With Modifier2 held a sale moves five: 11 becomes 6, adding 250 for 1000, and free
			// space is back where it started.
			Run("axis Modifier2 1", $"drag \"ship list/Viewport/Content/Viper VT\" {vendor}", "axis Modifier2 0");
			Assert.Equal(("Viper VT (6)", "Credits: 1000", free), (Vipers(), Shown("Credits"), Free()));

			Run("click \"vendor list/Viewport/Content/Viper VT\"", "click \"vendor list/Viewport/Content/Viper VT\"");
			// A double click in the vendor list buys until the hold is full: free space drops to
			// 0, and each missile bought costs 50.
			Assert.Equal((0f, $"Viper VT ({6 + (int)free})", $"Credits: {1000 - 50 * (int)free}"), (Free(), Vipers(), Shown("Credits")));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void PartsRemovedInOneFrameStayRemovedAShieldlessOpponentIsShownAndNoVendorBuysMissiles() {
			StartSandbox();
			var opponent = GameObject.Find("OpponentShip").GetComponent<EquipmentGrids>();
			// Removes the opponent's shields before combat; ToList copies the list first, so it is
			// not changed while being walked.
			foreach (var shield in opponent.Components.Where(c => c is ShieldComponent).ToList()) opponent.RemoveComponent(shield);
			Run("click \"Start combat\"", "wait 0.5");
			// Removes every part within a single frame; after one more frame the body's mass must
			// fall to the dry mass and must not be rebuilt from stale parts.
			foreach (var part in Player.Grids.Components.ToList()) Player.Grids.RemoveComponent(part);
			Assert.Empty(Player.Grids.Components);
			Run("wait 0.1");
			Assert.Equal(Player.Steering.ShipDryMass, Player.GetComponent<Rigidbody>().mass);

			// Turns the vendor off so that the ammunition tab then runs without one; the double
			// click must not throw.
			GameObject.Find("Player vendor").SetActive(false);
			Run("wait 1.6", "press ShipDialog", "click \"Tab panel/Ammunition\"", "wait 0.1");
			Run("click \"ship list/Viewport/Content/Viper VT\"", "click \"ship list/Viewport/Content/Viper VT\"");
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void EachTurretsDropdownSetsItsMode() {
			StartSandbox();
			// The turrets listed after "Next vendor" belong to OpponentShip, which is where the
			// modes are read.
			Run("click \"Next vendor\"", "click \"Tab panel/Turrets\"", "wait 0.1");
			Assert.Equal("Turret Top turret", Shown("Turrets view/Turret list/Turret template(Clone)#1/Name"));
			Assert.Equal("Turret Bottom turret", Shown("Turrets view/Turret list/Turret template(Clone)#2/Name"));
			// The trailing number picks a dropdown option; going by the assert, option 1 gives
			// AttackMyTarget and option 2 gives ManualTrigger, in the same order as the rows.
			Run("click \"Turret list/Turret template(Clone)#1/Command\" 1", "click \"Turret list/Turret template(Clone)#2/Command\" 2");
			var modes = GameObject.Find("OpponentShip").GetComponent<EquipmentGrids>().Components.OfType<BaseTurretComponent>().Select(t => t.TurretMode);
			Assert.Equal(new[] { TurretMode.AttackMyTarget, TurretMode.ManualTrigger }, modes);
		}

		[Fact]
		public void FleetShipsAreBoughtNearThePlayerSelectedMadeFlagshipAndSold() {
			StartSandbox();
			var first = Player;
			Run("drag \"Vendor ships/Vendor ship template(Clone)\" \"Fleet view/Fleet ships\"", "wait 0.1");
			// The bought ship is recognised by having the original player ship as its flagship.
			var bought = EntityManagers.Instance.spaceShips.All().Single(s => s.FlagShip == first);
			Assert.Equal(Race.PLAYER, bought.RadarTarget.race);
			Assert.InRange(Vector3.Distance(bought.transform.position, first.transform.position), 100, 2000);
			Assert.Same(bought.Grids, ModDialog.EquipmentGrids);

			Run("click \"Fleet ships/Fleet ship template(Clone)#1\"", "wait 0.5");
			Assert.Same(first.Grids, ModDialog.EquipmentGrids);
			// A double click on the second entry makes the bought ship the player's ship, strips
			// PlayerShip from the old one and makes it follow the new flagship.
			Run("click \"Fleet ships/Fleet ship template(Clone)#2\"", "click \"Fleet ships/Fleet ship template(Clone)#2\"");
			Assert.Same(bought.gameObject, EntityManagers.Instance.PlayerShip);
			Assert.Null(first.GetComponent<PlayerShip>());
			Assert.Same(bought, first.FlagShip);
			Assert.True(Session.Find(Dialog + "Fleet view/Fleet ships/Fleet ship template(Clone)#2/Flagship").activeSelf);

			Run("drag \"Fleet ships/Fleet ship template(Clone)#1\" \"Fleet view/Vendor ships\"", "wait 0.1");
			// Unity's overloaded equality reports a destroyed object as null, so this shows the
			// sold ship is gone.
			Assert.True(first == null);
			Assert.Single(Object.FindObjectsOfType<DraggableShipIcon>());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void RepairRefillsAtItsCostAndTheDialogClosesUnlessForbidden() {
			StartSandbox();
			// Before combat the toggle leaves the dialog open.
			Run("press ShipDialog");
			Assert.NotNull(ModDialog);
			// Two decoys fired and two seconds of thrust give the 11-credit repair bill checked
			// next; the final press reopens the dialog.
			Run("click \"Start combat\"", "wait 0.5", "press Decoys", "wait 1.1", "press Decoys", "axis Throttle 1", "wait 2", "axis Throttle 0", "press ShipDialog", "wait 0.1");
			Assert.Equal("Repair & refill (<color=green>11cr.</color>)", Shown("Actions/Repair All Button/Text"));
			Assert.StartsWith("PlayerShip\n\nPower generation: 30kW\n", Shown("Actions/Power analysis/Text"));
			Run("click \"Actions/Repair All Button\"");
			// Paying the 11 credits leaves 1000 - 11 = 989.
			Assert.Equal(989, Wallet.Credits);
			Assert.Equal((10, 100f), (Player.Steering.DecoysLeft, Player.Steering.FuelLeft));
			Run("press ShipDialog");
			Assert.Null(ModDialog);
		}

		[Fact]
		public void TheTradeInCoversTheShortfallOnlyWhereTheNewPartReplacesOne() {
			StartSandbox("Components");
			Wallet.Credits = 450;
			ModDialog.RedrawDialog();
			Run("wait 0.1");
			// At 450 credits, even the 100-credit trade-in on the old reactor leaves 550, short of
			// 600, so the price shows in the negative colour and the drop is refused.
			Assert.EndsWith(TextFormatter.BeginNegativeColor + "600cr.</color>", Shown("Components view/Scroll View/Viewport/Content/Fighter reactor Mk2/Description"));
			Run("drag \"Content/Fighter reactor Mk2\" \"Ship Image/Core\"");
			Assert.Equal(("You can't afford this.", 450), (Shown("Actions/Description/Text"), Wallet.Credits));

			Run("drag \"Core/Fighter thrusters@2,0\" \"Components view/Scroll View/Viewport/Content\"");
			Wallet.Credits = 550;
			ModDialog.RedrawDialog();
			Run("wait 0.1");
			// At 550 the price alone can't be paid, but 550 + 100 covers 600, so it shows in the
			// warning colour; the drop leaves 550 - 600 + 100 = 50.
			Assert.EndsWith(TextFormatter.BeginWarningColor + "600cr.</color>", Shown("Components view/Scroll View/Viewport/Content/Fighter reactor Mk2/Description"));
			// Dropped on the free cell it can't be paid for; the nearest part with a trade-in that covers it is replaced.
			Run("drag \"Content/Fighter reactor Mk2\" \"Ship Image/Core\"");
			Assert.Equal(50, Wallet.Credits);
			Assert.StartsWith("Fighter reactor Mk2@0,0, Fighter capacitor@1,0, Fighter warp coil@3,0", Fitted(Player));
		}

		[Fact]
		public void VendorsPriceGoodsByNameTradeAtThatPriceAndKeepTheirStock() {
			StartSandbox("Components");
			var vendor = ModDialog.Vendor;
			var parts = Player.Grids.Components;
			// Prices follow part names: the Mk2 sells for 600, the stock reactor trades in at 100,
			// and the sensor has no price.
			Assert.Equal(600, vendor.GetPriceFor(Prefabs.FighterReactorMk2.GetComponent<EquipmentGridComponent>()).Value);
			Assert.Equal(100, vendor.GetPriceFor(parts.First(p => p.GuiName == "Fighter reactor")).Value);
			var sensor = parts.First(p => p.GuiName == "Fighter sensor");
			Assert.False(vendor.GetPriceFor(sensor).HasValue);
			var viper = Prefabs.ViperMissile.GetComponent<BaseMissile>();
			// Taking three from a stock of 100 leaves 97, and the missile price stays at 50.
			vendor.ChangeItemQuantity(viper, -3);
			Assert.Equal((50, 97), (vendor.GetPriceFor(viper).Value, vendor.SoldMissiles[0].Count));

			// Set writes a private field by name; with it on, the sensor is priced at 0, so
			// selling it removes it without changing the 1000 credits.
			vendor.Set("willBuyEverythingForFree", true);
			Assert.Equal(0, vendor.GetPriceFor(sensor).Value);
			Run("drag \"Core/Fighter sensor@5,0\" \"Components view/Scroll View/Viewport/Content\"");
			Assert.Equal("Sell for -", Shown("Actions/Description/Text"));
			Assert.DoesNotContain("Fighter sensor", Fitted(Player));
			Assert.Equal(1000, Wallet.Credits);
		}

		[Fact]
		public void ThePowerAnalysisComparesTheCurrentFitWithAnAddedOrReplacedPart() {
			StartSandbox("Components");
			var mk2 = Prefabs.FighterReactorMk2.GetComponent<EquipmentGridComponent>();
			var coil = Player.Grids.Components.First(c => c is WarpcoilComponent);
			// With one argument the part is compared as an addition: 30kW + 60kW = 90kW, and warp
			// speed rises from 800 to 2000.
			ModDialog.RefreshPowerAnalysis(mk2);
			var added = Shown("Actions/Power analysis/Text");
			Assert.StartsWith("PlayerShip\n(add Fighter reactor Mk2)\nPower generation: 90kW (<color=green>+60kW</color>)\n", added);
			Assert.Contains("Max warp speed: 2000 (<color=green>+1200</color>)\nLimited by: warp drive rating (<color=maroon>weak reactor</color>)", added);
			Assert.Contains("Mass: 21t (<color=maroon>+2.0t</color>)", added);

			// With a second argument that part is replaced; taking out the warp coil leaves no
			// warp drive, and the shown masses (21t with +2.0t, 20t with +1.0t) put the coil at
			// 1t.
			ModDialog.RefreshPowerAnalysis(mk2, coil);
			var replaced = Shown("Actions/Power analysis/Text");
			Assert.StartsWith("PlayerShip\n(Fighter warp coil > Fighter reactor Mk2)\n", replaced);
			Assert.Contains("Max warp speed: 0 (<color=maroon>-800</color>)\nLimited by: no warp drive (<color=maroon>weak reactor</color>)", replaced);
			Assert.Contains("Mass: 20t (<color=maroon>+1.0t</color>)", replaced);
		}

		[Fact]
		public void RepairCostsHullArmourDecoysAndFuelRoundedUpOnceAndNeedsTheMoney() {
			StartSandbox();
			Run("click \"Start combat\"", "wait 0.5");
			var damage = Player.Damage;
			// Get and Set reach private fields by name to damage the hull, armour, decoys and fuel
			// directly.
			damage.Set("hp", damage.initialHp - 10);
			var armor = (System.Collections.Generic.Dictionary<ShieldOrArmorIndex, float>)damage.Get("armor");
			armor[armor.Keys.First()] -= 4;
			Player.Steering.Set("decoysLeft", Player.Steering.DecoysLeft - 2);
			Player.Steering.Set("fuelLeft", Player.Steering.FuelCapacity - 50);
			Wallet.Credits = 100;
			Run("press ShipDialog");
			// The 131-credit bill exceeds the 100 credits, so the label uses the negative colour
			// and the click changes nothing.
			Assert.Equal(131, ModDialog.CalcRepairCost());
			Assert.Equal("Repair & refill (" + TextFormatter.BeginNegativeColor + "131cr.</color>)", Shown("Actions/Repair All Button/Text"));
			Run("click \"Actions/Repair All Button\"");
			Assert.Equal(100, Wallet.Credits);

			Wallet.Credits = 1000;
			ModDialog.RedrawDialog();
			Run("click \"Actions/Repair All Button\"");
			// With 1000 credits the repair goes through: 1000 - 131 = 869, and everything is
			// restored.
			Assert.Equal(869, Wallet.Credits);
			Assert.Equal((damage.initialHp, 0f, 0), (damage.hp, damage.ArmorHitPointsLostInTotal(), Player.Steering.DecoysToRefill));
			Assert.Equal("Repair & refill (" + TextFormatter.BeginPositiveColor + "-</color>)", Shown("Actions/Repair All Button/Text"));
		}

		[Fact]
		public void TheRepairButtonFollowsTheVendorInRangeAndAPirateWithin800UnitsLocksTrading() {
			StartSandbox();
			Run("click \"Start combat\"", "wait 0.5");
			var vendor = GameObject.Find("Player vendor");
			vendor.SetActive(false);
			// The wait lets the dialog notice the vendor is gone; with no vendor the repair button
			// is absent.
			Run("wait 1.6", "press ShipDialog");
			Assert.Null(ModDialog.Vendor);
			Assert.Equal("Credits: 1000", Shown("Credits"));
			// GameObject.Find only returns active objects, so null also covers a button that
			// exists but is hidden.
			Assert.Null(GameObject.Find(Dialog + "Actions/Repair All Button"));

			vendor.SetActive(true);
			Run("wait 2.6");
			Assert.Equal("Repair & refill (" + TextFormatter.BeginPositiveColor + "-</color>)", Shown("Actions/Repair All Button/Text"));
			var pirate = GameObject.Find("OpponentShip").transform;
			// At 790 units the opponent counts as a nearby hostile and trading is locked; moved to
			// 2000 units, the lock lifts.
			pirate.position = Player.transform.position + Vector3.up * 790;
			Run("wait 1");
			Assert.True(ModDialog.IsVendorDisabledDueToHostiles);
			Assert.Equal("There are enemies nearby.", Shown("Vendor not available/Text"));
			pirate.position = Player.transform.position + Vector3.up * 2000;
			Run("wait 1");
			Assert.Null(GameObject.Find(Dialog + "Vendor not available"));
		}
	}
}
