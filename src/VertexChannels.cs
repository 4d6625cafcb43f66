// The mesh channels that a bake writes and the light-bake cache stores.
[System.Flags]
public enum VertexChannels
{
	Position = 1,
	Normal = 2,
	Color = 4,
	UV = 8,
	All = Position | Normal | Color | UV
}
