#region Using Directives

using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using System.Diagnostics;

#endregion

namespace VisualStudioSolutionUploader
{
	class SolutionManager
	{
		/// <summary>
		/// Copies to user temp directory, and creates 
		/// Zip of Visual Stuido Solution/Project
		/// <returns>File path of Zip</returns>
		/// </summary>
		public string ZipSolution(PluginSettings settings)
		{
			if (string.IsNullOrEmpty(settings.SelectedSolution))
				return null;

			// get a working path where to put it
			string workingPath = Path.GetTempPath();

			// copy project to temp
			workingPath = CopyDirectoryToTemp(Path.GetDirectoryName(settings.SelectedSolution), workingPath, settings.Clean, settings.CleanFilter);
		
			// construct zip path
			string tempPath = Path.GetTempPath();
			string zipFilename = Path.Combine(tempPath, settings.SolutionZipFile);

			// zip everything in the directory
			Zip(zipFilename, workingPath);

			return zipFilename;
		}


		/// <summary>
		/// Copies directory (with sub directories) to temp path
		/// </summary>
		/// <param name="directory">Directory to copy</param>
		/// <param name="tempPathToStoreDirectory">e.g. $tmp/user/blog</param>
		private string CopyDirectoryToTemp(string directory, string tempPathToStoreDirectory, bool clean, string filterList)
		{
			// no clean? no filter!
			if (!clean)
				filterList = "";

			// save the current directory
			string currentDirectoryName = Path.GetFileName(directory);
			// The copy keeps the solution folder's name, e.g. C:\src\Blog\Blog.sln becomes
			// %TEMP%\Blog, so the archive has a single top-level folder.
			string tempPath = Path.Combine(tempPathToStoreDirectory, currentDirectoryName);

			// now copy, with all the sub directories
			ProcessDirectory(directory, tempPath, filterList, true);

			// return the complete temp path
			return tempPath;
		}

		/// <summary>
		/// The root directory is always processed even if its own name matches the filter, so the
		/// copy target exists for its files; a filtered subdirectory is skipped entirely.
		/// </summary>
		private void ProcessDirectory(string dir, string tempPathToStoreDirectory, string filterList, bool root)
		{
			// only create if does not exist
			if (root || IsValid(dir, filterList))
			{
				if (!Directory.Exists(tempPathToStoreDirectory))
					Directory.CreateDirectory(tempPathToStoreDirectory);
			}
			else
			{
				// only create root directory
				if (!root)
					return;
			}


			string[] files = Directory.GetFiles(dir);
			foreach (string file in files)
			{		
				string filename = Path.GetFileName(file);
				if (IsValid(filename, filterList))
					File.Copy(file, Path.Combine(tempPathToStoreDirectory, filename), true);
			}

			// now the sub directories, each walked the same way
			string[] subDirectories = Directory.GetDirectories(dir);
			foreach (string subDirectory in subDirectories)
				ProcessDirectory(subDirectory, Path.Combine(tempPathToStoreDirectory, Path.GetFileName(subDirectory)), filterList, false);
		}

		/// <summary>
		/// Returns false when the name ends with any non-empty entry of the semicolon-separated
		/// list; the match is case-sensitive, so "obj" does not match "Obj". An empty list filters
		/// nothing.
		/// </summary>
		private bool IsValid(string test, string filterList)
		{		
			bool result = true;
			foreach (string filter in filterList.Split(';'))
			{
				// skip empty filters
				if (string.IsNullOrEmpty(filter))
					continue;

				// do we have a match?
				if (test.EndsWith(filter) || test.Equals(filter))
					result = false;
			}
			return result;
		}

		/// <summary>
		/// Zip a directory
		/// </summary>
		/// <param name="fileName">File to create</param>
		/// <param name="directoryToZip">Directory to zip</param>
		public void Zip(string fileName, string directoryToZip)
		{
			// if the file exists, remove it
			if (File.Exists(fileName))
				File.Delete(fileName);

			// make the zip
			FastZip zip = new FastZip();
			zip.CreateEmptyDirectories = true;
			// The working copy is zipped recursively with no file filter, then deleted;
			// ZipSolution's temp folder only lives until this returns.
			zip.CreateZip(fileName, directoryToZip, true, "");

			// remove temp directory
			if (Directory.Exists(directoryToZip))
				Directory.Delete(directoryToZip, true);
		}

		public string BuildSolution(PluginSettings settings)
		{
			// set path for build zip
			settings.BuildZipFile = string.Format("{0}_binaries.zip", Path.GetFileNameWithoutExtension(settings.SolutionZipFile));
			// construct temp file path; this is where it will be built and zipped
			string tempPath = Path.GetTempPath();
			// From SolutionZipFile "Blog.zip" this gives BuildZipFile "Blog_binaries.zip" and the
			// folder %TEMP%\Blog_binaries.
			string tempBuildPath = Path.Combine(tempPath, Path.GetFileNameWithoutExtension(settings.BuildZipFile));

			// MSBuild path
			string msBuildPath = String.Format(@"C:\Windows\Microsoft.NET\Framework\{0}\MSBuild.exe", "v2.0.50727");
			// build arguments for Release
			string msBuildArguments = string.Format("\"{0}\" /p:Configuration=Release ", settings.SelectedSolution);

			// create the temp build directory
			if (!Directory.Exists(tempBuildPath))
				Directory.CreateDirectory(tempBuildPath);

			// this is the program we are going to use to build the solution
			ProcessStartInfo info = new ProcessStartInfo(
				msBuildPath,
				msBuildArguments);
			// The working directory does not decide where MSBuild puts output, because the
			// solution path is absolute; the output is collected from each bin folder under the
			// solution's folder afterwards.
			info.WorkingDirectory = tempBuildPath;
			info.CreateNoWindow = true;
			info.WindowStyle = ProcessWindowStyle.Hidden;

			// ready, set, go!
			using (Process releaseBuild = Process.Start(info))
			{
				// Build exit codes are not checked; a failed build still leads on to copying
				// whatever bin already holds.
				if (releaseBuild != null)
					releaseBuild.WaitForExit();
			}

			// now we need to re-build same project but in Debug
			msBuildArguments = string.Format("\"{0}\" /p:Configuration=Debug ", settings.SelectedSolution);
			// The same start info is reused, so only the configuration changes between the Release
			// and Debug runs.
			info.Arguments = msBuildArguments;
			using (Process debugBuild = Process.Start(info))
			{
				if (debugBuild != null)
					debugBuild.WaitForExit();
			}

			// now toss it all into temp and return a path to it; each project builds into its own bin
			foreach (string binDirectory in Directory.GetDirectories(Path.GetDirectoryName(settings.SelectedSolution), "bin", SearchOption.AllDirectories))
				CopyBuildToTemp(binDirectory, tempBuildPath);

			// update user profile
			settings.BuildPath = tempBuildPath;

			// return
			return settings.BuildPath;
		}

		private void CopyBuildToTemp(string solutionBuildDirectory, string tempPathToSave)
		{
			// Each child of bin, such as Release or Debug, becomes its own folder; only files
			// directly inside it are copied.
			foreach (string buildConfigPath in Directory.GetDirectories(solutionBuildDirectory))
			{
				// create a path for temp dir; consists of temp path + config
				string tempConfigPath = Path.Combine(tempPathToSave, Path.GetFileName(buildConfigPath));
				if (!Directory.Exists(tempConfigPath))
					Directory.CreateDirectory(tempConfigPath);

				// buildConfigPath is where the solution was built
				string[] files = Directory.GetFiles(buildConfigPath);
				foreach (string file in files)
					File.Copy(file, Path.Combine(tempConfigPath, Path.GetFileName(file)), true);
			}
		}
	}
}
