// Stand-in for updates.example: the desktop release feed (schema 1, a mac package newer than the project's
// version) and the package it names, a zip of at least 1 MB made at start, whose size and SHA-256 the feed gives.
// Env GARRITO_UPDATE_SHA256, read at start, makes the feed name that hash instead (a package that fails its check).
using System.IO.Compression;
using System.Security.Cryptography;

namespace Garrito.Services;

static class Updates
{
    /// <summary>Newer than the project's ApplicationVersion (src/Universe.csproj, 1.4.0).</summary>
    const string Version = "1.5.0";
    const string PackagePath = "/desktop-releases/garrito-universe-desktop-" + Version + "-mac.zip";
    static readonly byte[] package = Package();
    static readonly string sha256 = Environment.GetEnvironmentVariable("GARRITO_UPDATE_SHA256") ?? Convert.ToHexStringLower(SHA256.HashData(package));

    /// <summary>A zip holding a stand-in app bundle; 1.2 MB of seeded noise keeps it over 1 MB.</summary>
    static byte[] Package()
    {
        var noise = new byte[1_200_000]; new Random(1).NextBytes(noise);
        using var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var entry = archive.CreateEntry("Garrito Universe Desktop.app/Contents/MacOS/Garrito Universe Desktop").Open())
            entry.Write(noise);
        return zip.ToArray();
    }

    public static void Map(WebApplication app)
    {
        var updates = app.MapGroup("").RequireHost("updates.example");
        updates.MapGet("/desktop-releases/stable.json", () => Results.Json(new { schema = 1, mac = new {
            version = Version, url = "https://updates.example" + PackagePath, bytes = package.LongLength,
            sha256 } }));
        updates.MapGet(PackagePath, () => Results.Bytes(package, "application/zip"));
    }
}
