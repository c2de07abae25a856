/// <summary>
/// Tags a game object with an integer kind that indexes the controller's prefab array and lets
/// pooled pieces be matched by kind for reuse; TYPE_NONE (-1) means untagged.
/// </summary>
public class scriptObjectInfo : UnityEngine.MonoBehaviour {
	
	public const int TYPE_NONE = -1;

	public const int TYPE_TILE_WALL_V = 0;
	public const int TYPE_SAW_BLADE_S = 1;
	public const int TYPE_CEILING_SPIKE = 2;
	public const int TYPE_LOOSE_SKULL = 3;
	public const int TYPE_SAW_BLADE_L = 4;
	public const int TYPE_TILE_WALL_BLACK = 5;
	public const int TYPE_BG_TUBE = 6;
	public const int TYPE_BG_FISH = 7;
	public const int TYPE_TILE_WALL_H = 8;

	public int m_type = TYPE_NONE;
}
