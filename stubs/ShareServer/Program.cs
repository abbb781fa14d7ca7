// Stand-in for the share server ("share.example") that ShowPhotosView.PostVideo and PostImage upload to.
// Takes their multipart posts, keeps the files in --dir, answers the JSON PostResponse reads
// ({content, status, pic, url}, status 0 = success) and serves the kept files back at /files/NAME.
// Usage: ShareServer [--port N (8700; 0: a free one)] [--dir DIR (./share)]; listens on 127.0.0.1 only and prints
// "ShareServer listening on URL, files in DIR" once it is ready.
using Microsoft.Extensions.FileProviders;

int port = 8700;
string dir = "share";
for (int i = 0; i + 1 < args.Length; i += 2) {
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--dir") dir = args[i + 1];
}
dir = Path.GetFullPath(dir);
Directory.CreateDirectory(dir);

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();
app.Urls.Add($"http://127.0.0.1:{port}");
app.UseStaticFiles(new StaticFileOptions {
    FileProvider = new PhysicalFileProvider(dir), RequestPath = "/files", ServeUnknownFileTypes = true
});

// Keeps the form's file under its own name; returns the url it is served at, or "" if the form has none.
string Keep(HttpRequest req, IFormFile file) {
    if (file == null) return "";
    string name = Path.GetFileName(file.FileName);
    using (var fs = File.Create(Path.Combine(dir, name))) file.CopyTo(fs);
    Console.WriteLine($"kept {name} ({file.Length} bytes)");
    return $"{req.Scheme}://{req.Host}/files/{Uri.EscapeDataString(name)}";
}

IResult Answer(IFormCollection form, string url, string pic) =>
    Results.Json(url == ""
        ? new { content = "no file", status = 1, pic = "", url = "" }
        : new { content = form["desc"].ToString(), status = 0, pic, url });

// PostVideo: the video as "file", its thumbnail as "pic" (or a text field when there is none), title, desc, location.
app.MapPost("/api/pano/upload_video", async (HttpRequest req) => {
    var form = await req.ReadFormAsync();
    return Answer(form, Keep(req, form.Files.GetFile("file")), Keep(req, form.Files.GetFile("pic")));
});

// PostImage: the JPEG as "file[]", title, desc, location.
app.MapPost("/api/pano/upload_pic_2", async (HttpRequest req) => {
    var form = await req.ReadFormAsync();
    string url = Keep(req, form.Files.GetFile("file[]"));
    return Answer(form, url, url);
});

await app.StartAsync();
Console.WriteLine($"ShareServer listening on {string.Join(" ", app.Urls)}, files in {dir}");
await app.WaitForShutdownAsync();
