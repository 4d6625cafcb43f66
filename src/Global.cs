public static class Global
{
	// The folder under Resources that holds this game's rules, sections and props.
	public const string ResourceRoot = "World";
	// Version of the light-bake cache's format; a cache stored under another version is not loaded.
	public const int LightbakeVersion = 1;
}
