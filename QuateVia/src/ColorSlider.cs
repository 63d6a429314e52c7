/*
 * Picks a color from a horizontal gradient sprite. A drag's screen x becomes a 0..1 fraction of
 * the rect, the pointer child moves there, and the texture is sampled at the matching UV inside a
 * border margin. The result is sent upwards as a SetColor message, which SkinColorChooser
 * receives. Setting Color goes the other way: it finds that exact color in the middle texel row
 * and moves the pointer to it. Start must finish first, and a Color set earlier is applied after
 * the first end of frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ColorSlider : MonoBehaviour 
{
	public Image image;

	private float sliderPos = 0;
	private float colorUVx = 0;
	private int pixelMargin = 4; // because of the border
	private Texture2D texture;
	private float texWidth;
	private float uvMargin;
	private bool initialized = false;
	private RectTransform rectTrans;
	private RectTransform pointer;
	private Vector3[] screenCorners;
	private Color color = Color.black;

	void Awake()
	{
		screenCorners = new Vector3[4];
		rectTrans = (RectTransform) transform;
	}

	IEnumerator Start ()
	{
		texture = image.sprite.texture;
		// The pointer must be the first child of this object.
		pointer = (RectTransform) transform.GetChild(0);
		texWidth = texture.width;
		// E.g. a 256-pixel-wide texture gives 4/256 = 0.015625 in UV.
		uvMargin = pixelMargin / texWidth;
		// A color assigned through Color before Start is kept, but black counts as unset and is
		// replaced by the first texel inside the margin.
		if (color == Color.black)
		{
			color = texture.GetPixelBilinear(uvMargin, 0.5f);
		}

		initialized = true;
		yield return new WaitForEndOfFrame();  // to allow the layout-driven position-changes of the rects take place
		SetPointerPositionToColor();
	}

	public Color Color
	{
		
		get
		{
			return color;
		}
		set
		{
			color = value;
			if (initialized)
			{
				SetPointerPositionToColor();
			}
		}
	}
	
	public void HandleMouseDrag(BaseEventData eventData)
	{
	    PointerEventData pointerEventData = (PointerEventData) eventData;
		PickColor(pointerEventData.position, pointerEventData.enterEventCamera);
	}
	
	void PickColor(Vector2 cursorScreenPos, Camera cam)
	{
		// Corners 0 and 2 are bottom-left and top-right, so their x values bound the rect. With no
		// camera, world coordinates are already screen pixels.
		rectTrans.GetWorldCorners(screenCorners);
		
		float menuTopLeft;
		float screenWidth;
		if (cam != null)
		{
			menuTopLeft = cam.WorldToScreenPoint(screenCorners[0]).x;
			screenWidth = cam.WorldToScreenPoint(screenCorners[2]).x - menuTopLeft;
		}
		else
		{
			menuTopLeft = screenCorners[0].x;
			screenWidth = screenCorners[2].x - menuTopLeft;
		}

		// E.g. a rect spanning x 100..300 with the cursor at 250 gives 0.75. The clamp pins drags
		// past either end to 0 or 1.
		sliderPos = (cursorScreenPos.x - menuTopLeft) / screenWidth;
		
		sliderPos = Mathf.Clamp01(sliderPos);
		PickColor(sliderPos);
	}

	public void PickColor(float percentage)
	{
		
		float width = rectTrans.rect.width;
		
		// Update position of pointer
		UpdatePointerPosition(width, percentage);
		
		
		
		// Get slected color from correct position
		color = texture.GetPixelBilinear(colorUVx, 0.5f);
		
		// Update visuals of avatar
		SendMessageUpwards("SetColor", color);
	}



	void UpdatePointerPosition(float width, float position)
	{
		
		// Adjust position to non margin area mapped to 0..1
		colorUVx = Mathf.Lerp(uvMargin, 1f - uvMargin, position);
		
		// Update position of pointer
		if (width < 0)
		{
			width = 0;
		}
		Vector2 anchoredPosition = pointer.anchoredPosition;
		anchoredPosition.x = width * position;
		pointer.anchoredPosition = anchoredPosition;
	}

	void SetPointerPositionToColor()
	{
		int numberOfPixelsPerRow = texture.width - 2 * pixelMargin;
		Color[] pixelsRow = texture.GetPixels(pixelMargin, texture.height / 2, numberOfPixelsPerRow, 1);
		int numberOfPixels = pixelsRow.Length;

		// Colors are compared as packed ARGB, so only an exact texel match moves the pointer, and
		// no match leaves it where it was.
		uint colorAsUInt = color.ColorToARGBUInt();

		float width = rectTrans.rect.width;
		
		for (int i = 0; i < numberOfPixels; i++)
		{
			uint pixelColor = pixelsRow[i].ColorToARGBUInt();
			if (pixelColor == colorAsUInt)
			{
				// i counts from the margin, so dividing by the row length gives back the slider
				// fraction, e.g. a match at i = 62 of 248 gives 0.25.
				sliderPos = (float) i / (float) numberOfPixelsPerRow;

				UpdatePointerPosition(width, sliderPos);
				return;
			}
		}
		
	}
}
