using Whisper.ViewModels;

namespace Whisper.Tests;

public sealed class ModelFolderTests : IDisposable
{
	readonly string dir = Directory.CreateTempSubdirectory("models").FullName;

	public void Dispose() => Directory.Delete(dir, true);

	// A readable manifest lists its models found on disk, sized from the manifest; without one,
	// or with a malformed one, every .cgml file is listed with its own size
	[Theory]
	[InlineData(null, "base, 0 MB|tiny en, 1 MB")]
	[InlineData("tiny-en\t150000000\n\nmissing\t5\n", "tiny en, 144 MB")]
	[InlineData("tiny-en 150000000\n", "base, 0 MB|tiny en, 1 MB")]
	public void modelsListed(string? manifest, string expected)
	{
		File.WriteAllBytes(Path.Combine(dir, "tiny-en.cgml"), new byte[1000]);
		File.WriteAllBytes(Path.Combine(dir, "base.cgml"), []);
		File.WriteAllBytes(Path.Combine(dir, "other.bin"), new byte[10]);
		if (manifest != null)
			File.WriteAllText(Path.Combine(dir, "models.txt"), manifest);

		LocalModelItem[] models = LocalModelItem.getModels(dir);
		Assert.Equal(expected, string.Join("|", models.Select(m => m.ToString()).Order()));
		Assert.All(models, m => Assert.True(File.Exists(m.path)));
		Assert.Empty(LocalModelItem.getModels(Path.Combine(dir, "none")));
	}
}
