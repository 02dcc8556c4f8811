// Stand-in for NGUI 2.x UILabel: keeps its text, font and line settings; measures text with its font; draws nothing.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] UIFont mFont;
	[SerializeField] string mText = "";
	[SerializeField] int mMaxLineWidth = 0;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] bool mEncoding = true;
	[SerializeField] UIFont.SymbolStyle mSymbols = UIFont.SymbolStyle.Uncolored;

	/// <summary>Null is kept as an empty text.</summary>
	public string text { get { return mText; } set { mText = value ?? ""; } }
	public UIFont font { get { return mFont; } set { mFont = value; } }
	public int lineWidth { get { return mMaxLineWidth; } set { mMaxLineWidth = value; } }
	public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = value; } }
	public bool supportEncoding { get { return mEncoding; } set { mEncoding = value; } }
	public UIFont.SymbolStyle symbolStyle { get { return mSymbols; } set { mSymbols = value; } }

	/// <summary>The printed size in font-size units (one line is 1 high); (1, 1) without a font or text.</summary>
	public Vector2 relativeSize
	{
		get
		{
			if (mFont == null || string.IsNullOrEmpty(mText))
				return new Vector2(1f, 1f);
			return mFont.CalculatePrintedSize(mText, mEncoding, mSymbols);
		}
	}
}
