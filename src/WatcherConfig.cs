/*
 * Asset holding a font plus command and background colors.
 */
using UnityEngine;
  
[CreateAssetMenu]
public class WatcherConfig : ScriptableObject
{
    public Font font;
    public Color commandColor;
    public Color backColor;
}
