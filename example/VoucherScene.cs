// The voucher scene, built as its scene file would build it.
using System.Collections.Generic;
using System.Linq;
using FancyScrollView;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VoucherScene
{
	public GameObject Root, Button;
	public Example01ScrollView ScrollView;
	public ScrollPositionController Controller;
	public Transform Cells;

	public VoucherScene ()
	{
		Root = Engine.Create ("Example01", null, false);
		Button = Engine.Create ("兌換按鈕", Root.transform, false);
		var scene = Root.AddComponent<Example01Scene> ();
		scene.兌換按鈕 = Button;

		GameObject view = Engine.Create ("ScrollView", Root.transform);
		ScrollView = view.AddComponent<Example01ScrollView> ();
		Controller = view.AddComponent<ScrollPositionController> ();
		GameObject viewport = Engine.Create ("Viewport", view.transform);
		viewport.AddComponent<RectTransform> ().sizeDelta = new Vector2 (500, 666);
		Cells = viewport.transform;
		Engine.Set (scene, "scrollView", ScrollView);
		Engine.Set (ScrollView, "scrollPositionController", Controller);
		Engine.Set (ScrollView, "cellContainer", Cells);
		Engine.Set (ScrollView, "cellBase", CellPrefab ());
		Engine.Set (Controller, "viewport", viewport.transform);
	}

	static GameObject CellPrefab ()
	{
		GameObject cell = Engine.Create ("Cell", null, false);
		var script = cell.AddComponent<Example01ScrollViewCell> ();
		Engine.Set (script, "animator", cell.AddComponent<Animator> ());
		Engine.Set (script, "message", Engine.Create ("Message", cell.transform).AddComponent<Text> ());
		GameObject ticket = Engine.Create ("Ticket", cell.transform);
		ticket.AddComponent<RectTransform> ().sizeDelta = new Vector2 (600, 800);
		Engine.Set (script, "TicketShow", ticket.AddComponent<Image> ());
		Engine.Set (script, "已兌換", Engine.Create ("已兌換", cell.transform, false));
		Engine.Set (script, "Ticket", Enumerable.Range (0, 3).Select (i => new Sprite { name = "ticket" + i }).ToArray ());
		return cell;
	}

	/// <summary>
	/// Loads the scene (Awake, OnEnable) and plays its first frame (Start).
	/// </summary>
	public void Start ()
	{
		Root.SetActive (true);
		Engine.Frame (Root);
	}

	/// <summary>
	/// Drags the list dx pixels and releases it, as the event system would.
	/// </summary>
	public void Drag (float dx)
	{
		var eventData = new PointerEventData { delta = new Vector2 (dx, 0) };
		Controller.OnDrag (eventData);
		Controller.OnEndDrag (eventData);
		Engine.Frame (Root);
	}

	public IEnumerable<Example01ScrollViewCell> VisibleCells ()
	{
		return Enumerable.Range (0, Cells.childCount).Select (i => Cells.GetChild (i).gameObject)
			.Where (go => go.activeSelf).Select (go => go.GetComponent<Example01ScrollViewCell> ()).OrderBy (c => c.DataIndex);
	}

	public IEnumerable<string> Describe ()
	{
		yield return "button: " + (Button.activeSelf ? "shown" : "hidden");
		foreach (Example01ScrollViewCell cell in VisibleCells ()) {
			Transform ticket = cell.transform.Find ("Ticket");
			yield return $"cell {cell.DataIndex}: ticket={ticket.GetComponent<Image> ().sprite.name}" +
				$" redeemed={cell.transform.Find ("已兌換").gameObject.activeSelf}" +
				$" size={((RectTransform)ticket).sizeDelta}" +
				$" time={cell.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).normalizedTime:F2}";
		}
	}
}
