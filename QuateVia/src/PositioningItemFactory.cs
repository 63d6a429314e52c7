/*
 * Lays items out on a grid inside a logical area, by default x from -0.9 to 0.9 and y from -0.99
 * to 0.71, and scales objects to the chosen item size. PlaceItems tries grids that grow along the
 * width and along the height, keeps the one the orientation allows, writes each TrialItem's
 * logicalPosition and returns the item size. The inspector overriding fields replace the column
 * count, row limit and item size when set; subclasses supply GenerateTrial and the full
 * CreateItem.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame;
using UnityEngine;

[System.Serializable]
public abstract class PositioningItemFactory : ItemFactory {
	protected const int DEFAULT_MAX_COLUMNS 		= 5;

	protected const float DEFAULT_ITEM_AREA_X 		= -0.9f;
	protected const float DEFAULT_ITEM_AREA_WIDTH 	= 1.8f;
	protected const float DEFAULT_ITEM_AREA_Y 		= -0.99f;
	protected const float DEFAULT_ITEM_AREA_HEIGHT 	= 1.7f;

	protected const float DEFAULT_ITEM_WIDTH		= 0.36f;

	public LayoutParameter lastLayout;

	[Header("PositioningItemFactory")]
	public LayoutOrientation overridingOrientation;
	public int overridingColumnCount;
	public int overridingRowCount;
	public float overridingItemSize;

	public abstract List<BaseTrialObject> GenerateTrial (Trial activeTrial, LayoutParameter layout, 
        GameEventListener<QuateVia.game.MouseClickedEvent> clickListener);

	public abstract BaseTrialObject CreateItem (float itemSize, TrialItem item, string text, bool showText = true,
		float x = 0.0f, float y = 0.0f, float speedX = 0.0f, float speedY = 0.0f);

    /// <summary>
    /// Lays out with whatever lastLayout currently holds; MeshItemFactory.GenerateTrial stores each
    /// layout it receives there.
    /// </summary>
    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial,
        GameEventListener<QuateVia.game.MouseClickedEvent> clickListener)
    {
        return GenerateTrial(activeTrial, lastLayout, clickListener);
    }

    public List<BaseTrialObject> GenerateLineTrial (Trial activeTrial, int columnCount,
		GameEventListener<QuateVia.game.MouseClickedEvent> clickListener, 
		bool customLayout = false) {

		LayoutParameter layout = new LayoutParameter ();
		layout.orientation = overridingOrientation;
		// Zero overrides fall back to the caller's column count, and to maxRows 0, which
		// PlaceItems treats as its own limit of 10 rows.
		layout.maxColumns = overridingColumnCount == 0 ? columnCount : overridingColumnCount;
		layout.maxRows = overridingRowCount == 0 ? 0 : overridingRowCount;
		layout.customLayout = customLayout;

		return GenerateTrial (activeTrial, layout, clickListener);
	}

	protected PositioningItemFactory()
    {
	}
		
    public override BaseTrialObject CreateItem(TrialItem item)
    {
		float size = overridingItemSize < 0.01f ? (float)DEFAULT_ITEM_WIDTH : overridingItemSize;
		return CreateItem(item, size);
    }

	public BaseTrialObject CreateItem(TrialItem item, float size) {
        string itemText = item != null ? item.RichText : null;
        return CreateItem(size, item, itemText);
	}

	public void PlaceItems(List<BaseTrialObject> itemObjects, LayoutParameter layout, 
		float defaultItemSize = 0, float itemAreaX = DEFAULT_ITEM_AREA_X, 
		float itemAreaY = DEFAULT_ITEM_AREA_Y, float itemAreaWidth = DEFAULT_ITEM_AREA_WIDTH, 
		float itemAreaHeight = DEFAULT_ITEM_AREA_HEIGHT) {

		// The TrialItem overload writes positions into these same instances, which are then set
		// back on their objects and, unless the layout is custom, applied with the shared size.
		List<TrialItem> items = new List<TrialItem> (itemObjects.Count);
		for (int i = 0; i < itemObjects.Count; i++) {
			items.Add (itemObjects [i].Item);
		}
		// Position placeholder items
		float itemSize = PlaceItems (items, layout, 
			defaultItemSize, 
			itemAreaX,
			itemAreaY,
			itemAreaWidth,
			itemAreaHeight);

		for (int i = 0; i < itemObjects.Count; i++) {
			BaseTrialObject itemObject = itemObjects [i];
			TrialItem item = items [i];
			itemObject.Item = item;
			if (!layout.customLayout) {
				PositionAndScaleItem (itemObject.gameObject, item.logicalPosition,
				itemSize);
			}
		}
	}

	/// <summary>
	/// Sprite objects get their scale set outright from the sprite's on-screen width: a sprite a
	/// quarter of the screen wide has logical width 0.5, so itemSize 0.36 gives scale 0.72. Only
	/// the scale changes in this branch.
	/// </summary>
	protected void PositionAndScaleItem(GameObject tempItem, Vector2 position, float itemSize) {
		SpriteRenderer spriteRenderer = tempItem.GetComponent<SpriteRenderer> ();
		if (spriteRenderer != null) {
			Bounds spriteBounds = new Bounds ();
			if (spriteRenderer.sprite != null) {
				spriteBounds = spriteRenderer.sprite.bounds;
			} else {
				SpriteRenderer[] childSpriteRenderers = spriteRenderer.GetComponentsInChildren<SpriteRenderer> ();
				foreach (SpriteRenderer childRenderer in childSpriteRenderers) {
					if (childRenderer.sprite != null) {
						Bounds childBounds = childRenderer.sprite.bounds;
						spriteBounds.Encapsulate (childBounds);
					}
				}
			}
			Vector3 topLeft = Camera.main.WorldToScreenPoint (new Vector3 (spriteBounds.min.x, spriteBounds.max.y, 0));
			Vector3 bottomRight = Camera.main.WorldToScreenPoint (new Vector3 (spriteBounds.max.x, spriteBounds.min.y, 0));
			float screenWidth = Mathf.Abs (bottomRight.x - topLeft.x);
			float screenSpriteSize = screenWidth / Screen.width * 2f;

			float scale = (itemSize / screenSpriteSize);
			tempItem.transform.localScale = new Vector3 (scale, scale, scale);
		}  else {
			// Other objects have their current scale multiplied: a logical width of 0.18 with
			// itemSize 0.36 doubles it.
			float itemWidth = tempItem.GetLogicalWidth();
			float scale = (itemSize / itemWidth);
			Vector3 oldScale = tempItem.transform.localScale;
			tempItem.transform.localScale = new Vector3 (oldScale.x * scale, oldScale.y * scale, oldScale.z * scale);
			tempItem.SetLogicalPosition(position.x, position.y);
		}
	}
    
	public float PlaceItems (List<TrialItem> placeItems, LayoutParameter layout, 
		float defaultItemSize = 0, float itemAreaX = DEFAULT_ITEM_AREA_X, 
		float itemAreaY = DEFAULT_ITEM_AREA_Y, float itemAreaWidth = DEFAULT_ITEM_AREA_WIDTH, 
		float itemAreaHeight = DEFAULT_ITEM_AREA_HEIGHT) {

		// A size below 0.01 counts as unset and falls back to overridingItemSize, or else 0.36.
		if (defaultItemSize < 0.01f) {
			defaultItemSize = overridingItemSize < 0.01f ? (float)DEFAULT_ITEM_WIDTH : overridingItemSize;
		}
        
        var itemCount = placeItems.Count;

		float aspectRatio = Camera.main.aspect;
		float itemSize = defaultItemSize;

		// Use the appropriate maximum number of columns
		int maxCols = Mathf.Min (itemCount, 10);
		if (layout.maxColumns > 0) {
			maxCols = Mathf.Min (layout.maxColumns, itemCount);
		}

        // Start with all items in a single row
        int cols = itemCount;
		int rows = 1;
		int maxRows = 10;
		if (layout.maxRows > 0) {
			maxRows = System.Math.Min (layout.maxRows, maxRows);
		}
		float scaledAreaHeight = itemAreaHeight / Camera.main.aspect;

		if (itemCount > DEFAULT_MAX_COLUMNS || maxCols < itemCount) {
			float calcItemWidthX = 0;
			bool foundFitX = false;
			Vector2 grid = Vector2.zero;
			// Width-first search: for i columns the size is the default capped at width/i and rows
			// are i over the aspect, at least 1 and at most maxRows. With 8 items, a 16:9 aspect
			// and the defaults, i=4 gives 4x2 at size 0.36.
			for (int i = 1; i <= maxCols; i++) {
				calcItemWidthX = Mathf.Min (defaultItemSize, itemAreaWidth / (float)i);
				int alternateRowCount = (int)Mathf.Max (1f, i / aspectRatio);
				alternateRowCount = Mathf.Clamp (alternateRowCount, 0, maxRows);
				if (i * alternateRowCount >= itemCount) {
					grid = new Vector2 (i, alternateRowCount);
					foundFitX = true;
					break;
				}
			}
			// With no fit, calcItemWidthX keeps the size for maxCols columns.
			if (!foundFitX) {
				int minCols = Mathf.CeilToInt ((float)itemCount / (float)maxCols);
				minCols = Mathf.Clamp (minCols, 0, maxRows);
				grid = new Vector2 (maxCols, minCols);
			}

			float calcItemWidthY = 0;
			bool foundFitY = false;
			Vector2 gridY = Vector2.zero;
			// Height-first search, the mirror of the one above; for the same 8 items i=3 caps the
			// size at 0.956/3, about 0.319, with 5 columns, giving 5x3.
			for (int i = 1; i <= maxRows; i++) {
				calcItemWidthY = Mathf.Min (defaultItemSize, scaledAreaHeight / (float)i);
				int alternateColCount = (int)Mathf.Max (1f, i * aspectRatio);
				alternateColCount = Mathf.Clamp (alternateColCount, 0, maxCols);
				if (alternateColCount * i >= itemCount) {
					gridY = new Vector2 (alternateColCount, i);
					foundFitY = true;
					break;
				}
			}
			if (!foundFitY) {
				int minRows = Mathf.CeilToInt ((float)itemCount / (float)maxRows);
				minRows = Mathf.Clamp (minRows, 0, maxCols);
				gridY = new Vector2 (minRows, maxRows);
			}

			bool fitHorizontal;
			// Automatic orientation keeps the search that gives larger items; in the example 0.36
			// beats 0.319, so 4x2 wins.
			if (layout.orientation == LayoutOrientation.AUTOMATIC) {
				fitHorizontal = calcItemWidthX >= calcItemWidthY;
			} else {
				fitHorizontal = layout.orientation == LayoutOrientation.HORIZONTAL;
			}

			if (fitHorizontal) {
				cols = (int)grid.x;
				rows = (int)grid.y;
				if (rows * cols < itemCount) {
					var oldRows = rows;
					rows = Mathf.CeilToInt (itemCount / (float)cols);
					Debug.LogWarning ("Unable to fit " + itemCount + " items to [" + cols + "x" + oldRows + "] grid. Using " + rows + " rows instead.");
				}
				itemSize = calcItemWidthX;
			} else {
				cols = (int)gridY.x;
				rows = (int)gridY.y;
				if (rows * cols < itemCount) {
					var oldCols = cols;
					cols = Mathf.CeilToInt ((float)itemCount / (float)rows);
					Debug.LogWarning ("Unable to fit " + itemCount + " items to [" + oldCols + "x" + rows + "] grid. Using " + cols + " columns instead.");
				}
				itemSize = calcItemWidthY;
			}
		}

		// Rows are recomputed from the final column count, dropping empty rows: 5x3 for 8 items
		// becomes 5x2.
		rows = (int)Mathf.Ceil ((float)itemCount / (float)cols);

        int itemsToPlace = rows * cols;

		// Spacing is capped at the item size across and at size times aspect down, so a few items
		// pack together in the centre instead of spreading over the area.
		float itemWidth = itemSize * aspectRatio;
		float spacingX = Mathf.Min (itemAreaWidth / (float)cols, itemSize);
		float spacingY = Mathf.Min (itemAreaHeight / (float)rows, itemWidth);
		float usedAreaY = spacingY * rows;

		float startY = 0f;
		// A single row stays at y 0; several rows are centred on the area, each following row
		// adding spacingY.
		if (rows > 1) {
			startY = itemAreaY + itemAreaHeight*0.5f - usedAreaY*0.5f + spacingY*0.5f;
		}

		// Empty cells are split between the first row, half rounded down, and the last row, the
		// rest: 7 items in 4x2 put 4 in the first row and 3 in the last.
		int invisibleItemCount = itemsToPlace - itemCount;
		int itemIndex = 0;
		for (int i = 0; i < rows; i++) {
            int tempColCount = cols;
			if (i == 0) {
				tempColCount -= (int)(invisibleItemCount * 0.5f);
			} else if (i == rows - 1) {
				tempColCount -= (int)Mathf.Ceil (invisibleItemCount * 0.5f);
			}
			float startX = itemAreaX + itemAreaWidth*0.5f - (tempColCount-1)*0.5f*spacingX;
			for (int j = 0; j < tempColCount; j++) {
				TrialItem item = placeItems[itemIndex];
				item.logicalPosition = new Vector2 (startX, startY);
				itemIndex++;
				startX += spacingX;
			}
			startY += spacingY;
		}

		return itemSize;
	}
}
