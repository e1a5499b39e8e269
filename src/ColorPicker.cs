/*
 * Drives a hue-and-whiteness color picker. A pointer press sets a flag, and while it stays set
 * Update follows the mouse or first touch each frame. It converts that point to canvas units and
 * maps it inside the region's bounds to whiteness (x) and hue (y), then moves the marker and
 * refreshes the preview. SetColor runs the same mapping backwards from a Color, and Accept or
 * Cancel hand the result to EventController before going back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ColorPicker : MonoBehaviour {
	[SerializeField] private Image imageColorPreview = null;
	[SerializeField] private RectTransform holderPicker = null;
	[SerializeField] private RectTransform holderRegion = null;
	[SerializeField] private RectTransform holderCanvas = null;
	[SerializeField] private CanvasScaler canvasScaler = null;

	private bool buttonDown = false;
	private Color current = Color.white;

	private static ColorPicker s_instance = null;
	
	public void HandlePointerDown(BaseEventData data) {
		buttonDown = true;
	}
	
	public void SetColor(Color c) {
		float hue, whiteness, value;
		// Only hue and saturation are used; saturation is flipped into whiteness and the
		// brightness value is dropped.
		Color.RGBToHSV(c, out hue, out whiteness, out value);
		whiteness = 1f - whiteness;
		SetCurrent(whiteness, 1f - hue);

		Vector3 v = Vector3.zero;
		Bounds b = new Bounds(holderRegion.parent.localPosition, new Vector3(holderRegion.rect.width, holderRegion.rect.height, 1f));
		v.x = (whiteness * b.size.x) + b.min.x;
		// Marker y follows the unflipped hue, which matches Update, where 1 minus the y fraction
		// is passed as hue.
		v.y = (hue * b.size.y) + b.min.y;
		v -= holderRegion.parent.localPosition;
		
		holderPicker.localPosition = v;
	}
	
	void Update() {
		if(buttonDown) {
			// Check if the release was outside the window, if so release the slider
			if(!Input.GetMouseButton(0) && Input.touchCount == 0) {
				buttonDown = false;
				return;
			}
			
			// Find position
			Vector3 v = (Input.touchCount>0)?(Vector3)Input.GetTouch(0).position:Input.mousePosition;
			// Screen pixels become canvas units centred on the canvas: with screen width 1000,
			// pointer x 750 and canvas width 800, x becomes (750-500)/1000*800 = 200.
			v.x = (v.x-(Screen.width*0.5f))/Screen.width * holderCanvas.sizeDelta.x;
			v.y = (v.y-(Screen.height*0.5f))/Screen.height * holderCanvas.sizeDelta.y;

			Bounds b = new Bounds(holderRegion.parent.localPosition, new Vector3(holderRegion.rect.width, holderRegion.rect.height, 1f));
			v = MathStuff.Vector3Clamp(v, b);
			SetCurrent((v.x-b.min.x)/b.size.x, 1f-(v.y-b.min.y)/b.size.y);

			v -= holderRegion.parent.localPosition;			

			// Position picker
			holderPicker.localPosition = v;
		}
	}
	
	private void SetCurrent(float whiteness, float hue) {
		Color color = Color.black;
		// Scaling by 6 picks one of six segments running red, magenta, blue, cyan, green, yellow
		// and back to red. For example, 0.25 gives 1.5, which is the magenta-to-blue segment.
		// Values outside 0..1 leave the color black.
		hue *= 6f;
		if(hue>=0f && hue<=1f)
			color = Color.Lerp(Color.red, Color.magenta, MathStuff.SmoothI(hue));
		else if(hue>=1f && hue<=2f)
			color = Color.Lerp(Color.magenta, Color.blue, MathStuff.SmoothI(hue-1f));
		else if(hue>=2f && hue<=3f)
			color = Color.Lerp(Color.blue, Color.cyan, MathStuff.SmoothI(hue-2f));
		else if(hue>=3f && hue<=4f)
			color = Color.Lerp(Color.cyan, Color.green, MathStuff.SmoothI(hue-3f));
		else if(hue>=4f && hue<=5f)
			color = Color.Lerp(Color.green, Color.yellow, MathStuff.SmoothI(hue-4f));
		else if(hue>=5f && hue<=6f)
			color = Color.Lerp(new Color(1f,1f,0f,1f), Color.red, MathStuff.SmoothI(hue-5f));
		
		current = Color.Lerp(color, Color.white, whiteness);
		imageColorPreview.color = current;
	}

	public void Accept() {
		AnalyticSystem.ReportEvent ("custom_color");
		EventController.OnColorPickerReturn (current, false);
		GameController.GetHudController ().GoBack ();
	}

	public void Cancel() {
		EventController.OnColorPickerReturn (Color.clear, true);
		GameController.GetHudController ().GoBack ();
	}
}
