/*
 * Builds by hand the object tree the notification popup expects: a dialog with a header text,
 * three buttons with label texts, and a body holding a text box and an image frame.
 * NotificationPopup is added only once that tree exists. The tests check what Show writes into
 * those parts and how a button click or DismissWithResult runs a message's callbacks. They also
 * check how an icon URL fills the SdfImage or the Image, or changes the layout offsets.
 */
using System.IO;
using DraranorMessages;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class PopupTests
{
	NotificationPopup popup;
	Button[] buttons = new Button[3];
	Text header, body;
	RectTransform textBox, frame;
	Image image, sdf;

	/// <summary>
	/// Parents with worldPositionStays false, so local values stay as they were set.
	/// </summary>
	static Transform Node(Transform parent, string name, params System.Type[] types) {
		var t = new GameObject(name, types).transform;
		t.SetParent(parent, false);
		return t;
	}

	// Laid out as the popup's prefab is.
	public PopupTests() {
		var root = new GameObject("Popup");
		var dialog = Node(root.transform, "Dialog", typeof(RectTransform));
		header = Node(Node(dialog, "Header", typeof(RectTransform)), "HeaderText", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
		var list = Node(dialog, "Buttons", typeof(RectTransform));
		for(int i = 0; i < 3; i++) {
			buttons[i] = Node(list, "Button" + i, typeof(RectTransform), typeof(Button)).GetComponent<Button>();
			Node(buttons[i].transform, "Text", typeof(RectTransform), typeof(Text));
		}
		var bodyNode = Node(dialog, "Body", typeof(RectTransform));
		textBox = (RectTransform)Node(bodyNode, "Text", typeof(RectTransform), typeof(Text));
		body = textBox.GetComponent<Text>();
		// These known offsets let the icon test see whether Show moves the text box or the frame.
		textBox.offsetMin = new Vector2(100, 0);
		frame = (RectTransform)Node(bodyNode, "Image", typeof(RectTransform));
		frame.offsetMax = new Vector2(-300, 0);
		image = Node(frame, "Image", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		sdf = Node(frame, "SDFImage", typeof(RectTransform), typeof(SdfImage)).GetComponent<SdfImage>();
		popup = root.AddComponent<NotificationPopup>();
	}

	[Fact]
	public void ShowSetsTextsButtonsAndFocus() {
		popup.Show(new Popup { head = "H", body = "B", buttonLabels = new[] { "Yes", "No" }, defaultBtn = 1 });
		Assert.Equal(("H", "B"), (header.text, body.text));
		Assert.Equal("No", buttons[1].GetComponentInChildren<Text>().text);
		Assert.False(buttons[2].gameObject.activeSelf);
		Assert.Same(buttons[1].gameObject, EventSystem.current.currentSelectedGameObject);

		// With only two labels, defaultBtn 2 names no shown button, and focus goes to button 0
		// instead.
		popup.Show(new Popup { buttonLabels = new[] { "Yes", "No" }, defaultBtn = 2 });
		Assert.Same(buttons[0].gameObject, EventSystem.current.currentSelectedGameObject);
	}

	[Fact]
	public void ResultRunsTheButtonsActionOrAbortThenClose() {
		string log = "";
		Popup Message() {
			return new Popup { buttonLabels = new[] { "A", "B" }, onAbort = () => log += "abort ", onClose = () => log += "close ",
				buttonActions = new System.Action[] { () => log += "1 ", () => log += "2 " } };
		}
		popup.Show(Message());
		// Clicking button 1 runs only the second action and then onClose. Later, result 0 from
		// DismissWithResult runs onAbort then onClose, not the first button's action.
		buttons[1].onClick.Invoke();
		Assert.Equal("2 close ", log);
		log = "";
		popup.Show(Message());
		popup.DismissWithResult(0);
		Assert.Equal("abort close ", log);
	}

	[Fact]
	public void IconLoadsByUrlIntoTheSdfImageOrLeavesTheLayout() {
		string png = Path.Combine(Path.GetTempPath(), "popup-icon.png");
		// The Texture2D stub reads width and height from bytes 16 to 23, which gives the 16 by 8
		// checked below.
		File.WriteAllBytes(png, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 16, 0, 0, 0, 8 });
		var red = new Color(1, 0, 0);
		popup.Show(new Popup { buttonLabels = new[] { "OK" }, icon = { url = "file://" + png, sdf = true, color = red } });
		Assert.Equal((16, 8), (sdf.sprite.texture.width, sdf.sprite.texture.height));
		Assert.Equal(red, sdf.color);
		Assert.True(sdf.enabled && !image.enabled);
		Assert.Equal((100f, -300f), (textBox.offsetMin.x, frame.offsetMax.x));
		// Without sdf the plain Image shows, holding the same sprite object the SdfImage got from
		// this URL before.
		popup.Show(new Popup { buttonLabels = new[] { "OK" }, icon = { url = "file://" + png } });
		Assert.True(image.enabled && !sdf.enabled);
		Assert.Same(sdf.sprite, image.sprite);

		// A file that does not exist sets the text box's left offset to 0 and the frame's right
		// offset to 1.
		popup.Show(new Popup { buttonLabels = new[] { "OK" }, icon = { url = "file:///nowhere/icon.png" } });
		Assert.Equal((0f, 1f), (textBox.offsetMin.x, frame.offsetMax.x));
	}
}
