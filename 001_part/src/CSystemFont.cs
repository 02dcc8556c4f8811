/*
 * Renders text with a native font object and loads the result into a Unity texture. Each instance
 * creates a font handle that its finalizer deletes. CreateTextTexture renders the text natively;
 * GetTextTexture then reads the bytes out with a size query followed by a copy, and
 * ReleaseTextTexture frees the native result.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using LitJson;

public class CSystemFont
{
	private const string m_ExternalFileName = "ngserv";

	[DllImport(m_ExternalFileName, EntryPoint="SystemFont_New")]
	private static extern System.IntPtr SystemFont_New(string fontName, int fontHeight, bool antiAliasing);
	[DllImport(m_ExternalFileName, EntryPoint="SystemFont_Delete")]
	private static extern void SystemFont_Delete(System.IntPtr font);
	[DllImport(m_ExternalFileName, EntryPoint="SystemFont_CreateTextTexture")]
	private static extern bool SystemFont_CreateTextTexture(System.IntPtr font, string text, uint fontColor, uint bgColor);
	[DllImport(m_ExternalFileName, EntryPoint="SystemFont_ReleaseTextTexture")]
	private static extern void SystemFont_ReleaseTextTexture(System.IntPtr font);
    [DllImport(m_ExternalFileName, EntryPoint = "SystemFont_GetTextTexture")]
    private static extern int SystemFont_GetTextTexture(System.IntPtr font, byte[] texData);

    private System.IntPtr m_font;
    public CSystemFont(int fontHeight)
    {
        // A null font name is passed to the native constructor, with antialiasing on.
        m_font = SystemFont_New(null, fontHeight, true);
    }

    public CSystemFont(string fontName, int fontHeight, bool antiAliasing)
    {
        m_font = SystemFont_New(fontName, fontHeight, antiAliasing);
    }
    ~CSystemFont()
    {
        SystemFont_Delete(m_font);
    }

    public bool CreateTextTexture(string text, uint fontColor, uint bgColor)
    {
        // Null or empty text returns false without calling native code.
        if (text == null || text.Length == 0) return false;
        return SystemFont_CreateTextTexture(m_font, text, fontColor, bgColor);
    }

    public void ReleaseTextTexture()
    {
        SystemFont_ReleaseTextTexture(m_font);
    }

    public Texture2D GetTextTexture()
    {
        // The first call passes a null buffer only to learn the byte count; zero or less means
        // there is nothing to read.
        int size = SystemFont_GetTextTexture(m_font, null);
        if (size <= 0) return null;
        byte[] texData = new byte[size];
        SystemFont_GetTextTexture(m_font, texData);
       
        // LoadImage decodes the bytes as an encoded image and resizes the texture to match, so the
        // initial 1x1 size does not persist.
        Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        tex.LoadImage(texData);
        return tex;
    }
}
