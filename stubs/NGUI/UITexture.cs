// Stand-in for NGUI 2.x UITexture: a widget showing its material's texture; keeps the material; draws nothing.
public class UITexture : UIWidget
{
}
