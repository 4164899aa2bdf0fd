/*
 * Starts a VoucherScene from chosen PlayerPrefs entries and screen size, then reads its Describe
 * lines: first the button, then one line per visible cell with its ticket, redeemed mark, size and
 * scroll time. PlayerPrefs, Screen and Time are global, so tests run one at a time and each Start
 * clears PlayerPrefs first.
 */
using System.Linq;
using FancyScrollView;
using UnityEngine;
using Xunit;

// PlayerPrefs, Screen and Time are the engine's global state.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public class VoucherTests
{
	/// <summary>
	/// Prefs and screen size are set before scene.Start, as the lines read right after it must
	/// already reflect them.
	/// </summary>
	static VoucherScene Start (int screenWidth, int screenHeight, params (string key, int value)[] prefs)
	{
		PlayerPrefs.DeleteAll ();
		foreach (var (key, value) in prefs) PlayerPrefs.SetInt (key, value);
		(Screen.width, Screen.height) = (screenWidth, screenHeight);
		var scene = new VoucherScene ();
		scene.Start ();
		return scene;
	}

	static string[] Lines (VoucherScene scene) => scene.Describe ().ToArray ();

	[Theory]
	[InlineData (0, "button: shown")]
	[InlineData (2, "button: shown")]
	[InlineData (1, "button: hidden")]
	public void Screen_opens_with_two_cells_and_button_unless_voucher_0_is_redeemed (int redeemed, string button)
	{
		// Only the value 1 hides the button; 0 and 2 both leave it shown.
		var scene = Start (1080, 1920, ("兌換券_0_成功兌換", redeemed));

		Assert.Equal (button, Lines (scene)[0]);
		Assert.Equal (new[] { 0, 1 }, scene.VisibleCells ().Select (c => c.DataIndex));
	}

	[Fact]
	public void Cells_show_their_tickets_at_full_size_on_a_tall_screen ()
	{
		Assert.Equal (new[] {
			"button: shown",
			"cell 0: ticket=ticket0 redeemed=False size=(600.0, 800.0) time=0.50",
			"cell 1: ticket=ticket1 redeemed=False size=(600.0, 800.0) time=1.00",
		}, Lines (Start (1080, 1920)));
	}

	[Fact]
	public void TreasureSecond_2_shows_ticket_2_and_marks_come_from_progress_on_a_wide_screen ()
	{
		// 1600/1080 ≈ 1.48 is below 1.65, so tickets shrink to 500×666. TreasureSecond 2 puts
		// ticket2 in the second cell.
		var scene = Start (1080, 1600, ("TreasureSecond", 2), ("兌換券_0_成功兌換", 1));

		Assert.Equal (new[] {
			"button: hidden",
			"cell 0: ticket=ticket0 redeemed=True size=(500.0, 666.0) time=0.50",
			"cell 1: ticket=ticket2 redeemed=False size=(500.0, 666.0) time=1.00",
		}, Lines (scene));

		PlayerPrefs.SetInt ("兌換券_1_成功兌換", 1);
		// A pref changed after Start shows only once the scroll view runs its update again.
		scene.ScrollView._UseUpdate ();
		Assert.EndsWith ("ticket=ticket2 redeemed=True size=(500.0, 666.0) time=1.00", Lines (scene)[2]);
	}

	[Fact]
	public void Voucher_1_mark_shows_only_with_TreasureSecond_2 ()
	{
		var scene = Start (1080, 1920, ("兌換券_1_成功兌換", 1));

		Assert.Contains ("ticket=ticket1 redeemed=False", Lines (scene)[2]);
	}

	[Fact]
	public void A_cell_given_another_ticket_clears_the_redeemed_mark ()
	{
		var scene = Start (1080, 1920, ("兌換券_0_成功兌換", 1));

		// The first cell gets ticket1, and voucher 0's mark must not carry over to it.
		scene.ScrollView.UpdateData (new[] { "1", "0" }.Select (m => new Example01CellDto { Message = m }).ToList ());

		Assert.Contains ("cell 0: ticket=ticket1 redeemed=False", Lines (scene)[1]);
	}

	[Theory]
	[InlineData (1200, 1980, "size=(600.0, 800.0)")]
	[InlineData (1000, 1649, "size=(500.0, 666.0)")]
	public void Ticket_shrinks_only_below_height_over_width_1_65 (int width, int height, string size)
	{
		// 1980/1200 is exactly 1.65 and keeps full size; 1649/1000 = 1.649 shrinks.
		Assert.Contains (size, Lines (Start (width, height))[1]);
	}

	[Theory]
	[InlineData (-400, "time=0.00", "time=0.50")]
	[InlineData (3000, "time=0.50", "time=1.00")]
	[InlineData (-3000, "time=0.00", "time=0.50")]
	[InlineData (-200, "time=0.50", "time=1.00")]
	public void Drags_move_the_list_clamped_to_it_and_settle_on_the_nearest_cell (float dx, string cell0, string cell1)
	{
		var scene = Start (1080, 1920);

		// Cells start at times 0.5 and 1.0. A drag of -400 moves one cell on, -200 settles back,
		// and ±3000 stop at the list's ends.
		scene.Drag (dx);

		Assert.EndsWith (cell0, Lines (scene)[1]);
		Assert.EndsWith (cell1, Lines (scene)[2]);
	}
}
