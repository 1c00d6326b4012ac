// Stand-in for the app's server (a replacement written from the app's scripts, not the real server).
// The seed file: latest app versions, books with courses, today's homework.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StubServer
{
	public sealed class Seed
	{
		public string Host = "app-service.example:80";   // public host:port of zipUrl, without "http://"
		public int SignPoints = 5;
		public int PracticePoints = 1;
		public Dictionary<string, AppVersion> Versions = new Dictionary<string, AppVersion>();   // "ios", "android", "other"
		public List<Book> Books = new List<Book>();
		public List<HomeworkItem> Homework = new List<HomeworkItem>();

		public sealed class AppVersion
		{
			public int Version;
			public bool Force;
			public string ShowVersion = string.Empty;
			public string Url = string.Empty;
		}

		public sealed class Book
		{
			public string Name = string.Empty;
			public List<Course> Courses = new List<Course>();
		}

		public sealed class Course
		{
			public string Name = string.Empty;
			public int Id;   // the course's music id
			public int Version;
			public string Package;   // relative to the seed file's folder; null when none
			[JsonIgnore] public string FileName;   // download name under /files/
			[JsonIgnore] public string PackagePath;
		}

		public sealed class HomeworkItem
		{
			public int Id;
			public string Name = string.Empty;
			public int Book;
			public int Course;
			public int Index;
			public string BeginTime = string.Empty;   // "HH:mm"; replies prefix today's date
			public string EndTime = string.Empty;
		}

		/// <summary>seed.json in the server's project folder, recorded at build time by Server.csproj.</summary>
		public static string DefaultPath()
		{
			AssemblyMetadataAttribute dir = typeof(Seed).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
				.FirstOrDefault(m => m.Key == "ServerProjectDir");
			return Path.Combine(dir == null ? AppContext.BaseDirectory : dir.Value, "seed.json");
		}

		public static Seed Load(string path)
		{
			JsonSerializerOptions options = new JsonSerializerOptions
			{
				PropertyNameCaseInsensitive = true,
				IncludeFields = true,
				ReadCommentHandling = JsonCommentHandling.Skip,
			};
			Seed seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), options);
			string folder = Path.GetDirectoryName(Path.GetFullPath(path));
			for (int b = 0; b < seed.Books.Count; b++)
			{
				for (int c = 0; c < seed.Books[b].Courses.Count; c++)
				{
					Course course = seed.Books[b].Courses[c];
					course.PackagePath = course.Package == null ? null : Path.GetFullPath(Path.Combine(folder, course.Package));
					course.FileName = course.Package == null ? string.Format("Config{0:d2}{1:d2}.zip", b + 1, c + 1) : Path.GetFileName(course.PackagePath);
				}
			}
			return seed;
		}
	}
}
