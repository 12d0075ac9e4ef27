/*
 * Writes web assets to disk from the assembly's resources and from a build.zip beside the
 * assembly: script libraries, text and binary snippets, bitmaps, icons and the HMI build. The
 * ExtractWebResource overloads place relative names under WebPageDirectory, while
 * ExtractSnippetResource and the chart and Blockly helpers take a directory from the caller. Files
 * that already exist are left as they are, except HMI entries, which are attempted again and
 * logged when they fail. A failure on one file is logged and does not stop the others, while a
 * failure to open build.zip is passed to the caller. LoadJavascriptSource inlines script text into
 * an HTML page in place of a script tag.
 */
using Opc.Ua;
using PlugIn;
using System;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    public partial class RestDevice : IDevice, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Writes nine chart script files through the string overload of ExtractWebResource. A
        /// rooted directory outside WebPageDirectory is kept, since Path.Combine returns a rooted
        /// second argument as it is; a relative directory ends up under WebPageDirectory.
        /// </summary>
        private void ExtractChartJsFiles(string directory)
        {
            ExtractWebResource(System.IO.Path.Combine(directory, "chart.min.js"), Properties.Resources.chart_min);
            ExtractWebResource(System.IO.Path.Combine(directory, "hammer.min.js"), Properties.Resources.hammer_min);
            ExtractWebResource(System.IO.Path.Combine(directory, "hammer.min.js.map"), Properties.Resources.hammer_min_js);
            ExtractWebResource(System.IO.Path.Combine(directory, "chartjs-plugin-zoom.min.js"), Properties.Resources.chartjs_plugin_zoom_min);
            ExtractWebResource(System.IO.Path.Combine(directory, "luxon.min.js"), Properties.Resources.luxon_min);
            ExtractWebResource(System.IO.Path.Combine(directory, "chartjs-adapter-luxon.umd.min.js"), Properties.Resources.chartjs_adapter_luxon_umd_min);
            ExtractWebResource(System.IO.Path.Combine(directory, "chartjs-plugin-streaming.min.js"), Properties.Resources.chartjs_plugin_streaming_min);
            ExtractWebResource(System.IO.Path.Combine(directory, "chartjs-plugin-annotation.js"), Properties.Resources.chartjs_plugin_annotation);
            ExtractWebResource(System.IO.Path.Combine(directory, "chartjs-plugin-annotation.min.js"), Properties.Resources.chartjs_plugin_annotation_min);
        }

        private void ExtractBlocklyJsFiles(string directory)
        {
            ExtractWebResource(System.IO.Path.Combine(directory, "blockly.min.js"), Properties.Resources.blockly_min);
        }

        /// <summary>
        /// Unpacks build.zip into directory, dropping a leading "build/" from each entry, e.g.
        /// "build/static/js/main.js" becomes directory\static\js\main.js. Folder entries, which end
        /// in "/", only have their folder created. ExtractToFile does not overwrite, so an existing
        /// file raises an error that is logged before moving to the next entry. Errors opening the
        /// archive are rethrown.
        /// </summary>
        private void ExtractHmiResources(string directory)
        {
            try
            {
                string BuildZipPath = GetBuildZipPath();
                Utilities.WriteLog("Extrating HMI resource from \"{0}\" to \"{1}\"", BuildZipPath, directory);

                // The whole archive is read into memory first, so the zip file itself is closed
                // before extraction begins.
                using (System.IO.MemoryStream mem = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(BuildZipPath)))
                {
                    using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(mem, System.IO.Compression.ZipArchiveMode.Read))
                    {
                        foreach (var entry in archive.Entries)
                        {
                            string target = entry.FullName;

                            if (target.StartsWith("build/"))
                            {
                                target = target.Substring("build/".Length);
                            }

                            target = System.IO.Path.Combine(directory, target);

                            try
                            {
                                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));

                                if (!target.EndsWith("/"))
                                {
                                    entry.ExtractToFile(target);
                                    Utilities.WriteError("Extracted resource \"{0}\"", target);
                                }
                            }
                            catch (Exception f)
                            {
                                Utilities.WriteError(string.Format("Unable to extract resource \"{0}\". Error: {1}", target, f));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes text to a file under directory only if that file is not there yet. file is joined
        /// to directory unless it already starts with the directory string; this is a plain text
        /// prefix check, so "C:\web" with "C:\web\a.css" uses the file path as given.
        /// </summary>
        private void ExtractSnippetResource(string directory, string file, string content)
        {
            try
            {
                if (!file.StartsWith(directory))
                {
                    file = System.IO.Path.Combine(directory, file);
                }

                System.IO.Directory.CreateDirectory(directory);

                if (!System.IO.File.Exists(file))
                {
                    System.IO.File.WriteAllText(file, content);
                }
            }
            catch (Exception e)
            {
                Utilities.WriteError("An error ocurred while extracting web resource \"{0}\"", file);
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// Byte-array version of the same rule: existing files are never overwritten, and failures
        /// are logged rather than thrown.
        /// </summary>
        private void ExtractSnippetResource(string directory, string file, byte[] content)
        {
            try
            {
                if (!file.StartsWith(directory))
                {
                    file = System.IO.Path.Combine(directory, file);
                }

                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }

                if (!System.IO.File.Exists(file))
                {
                    System.IO.File.WriteAllBytes(file, content);
                }
            }
            catch (Exception e)
            {
                Utilities.WriteError("An error ocurred while extracting web resource \"{0}\"", file);
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// Saves a bitmap under WebPageDirectory unless the file exists. Unlike the string overload
        /// it does not create the folder, so the folder must already exist.
        /// </summary>
        private void ExtractWebResource(string file, System.Drawing.Bitmap bitmap)
        {
            try
            {
                if (!file.StartsWith(WebPageDirectory))
                {
                    file = System.IO.Path.Combine(WebPageDirectory, file);
                }

                if (!System.IO.File.Exists(file))
                {
                    bitmap.Save(file);
                }
            }
            catch (Exception e)
            {
                Utilities.WriteError("An error ocurred while extracting web resource \"{0}\"", file);
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// Icon variant. FileMode.Create is reached only when the file is absent, and the using
        /// block closes the stream after Icon.Save.
        /// </summary>
        private void ExtractWebResource(string file, System.Drawing.Icon icon)
        {
            try
            {
                if (!file.StartsWith(WebPageDirectory))
                {
                    file = System.IO.Path.Combine(WebPageDirectory, file);
                }

                if (!System.IO.File.Exists(file))
                {
                    using (System.IO.FileStream filestream = new System.IO.FileStream(file, System.IO.FileMode.Create))
                    {
                        icon.Save(filestream);
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.WriteError("An error ocurred while extracting web resource \"{0}\"", file);
                Utilities.WriteLog(e);
            }

        }

        /// <summary>
        /// Writes text content under WebPageDirectory, creating the folder first, and never
        /// overwrites an existing file. The final existence check logs the file whether it was just
        /// written or was already there.
        /// </summary>
        private void ExtractWebResource(string file, string content)
        {
            try
            {
                if (!file.StartsWith(WebPageDirectory))
                {
                    file = System.IO.Path.Combine(WebPageDirectory, file);
                }

                string directory = System.IO.Path.GetDirectoryName(file);

                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }

                if (!System.IO.File.Exists(file))
                {
                    // Only .js files whose parent folder name equals JavascriptDirectoryName or
                    // ExpertTrendJSDirectoryName go through the Encode call. If that call throws,
                    // the unchanged content is still written.
                    if (System.IO.Path.GetExtension(file) == ".js")
                    {
                        if (System.IO.Path.GetFileName(directory) == JavascriptDirectoryName ||
                            System.IO.Path.GetFileName(directory) == ExpertTrendJSDirectoryName)
                        {
                            try
                            {
                                content = Web_Utilities.JavascriptObfuscator.Encode(file, content);
                            }
                            catch (Exception e)
                            {
                                Utilities.WriteError("An error ocurred while obfuscating web resource \"{0}\"", file);
                                Utilities.WriteLog(e);
                            }
                        }
                    }

                    System.IO.File.WriteAllText(file, content);
                }

                if (System.IO.File.Exists(file))
                {
                    Utilities.WriteLog("Extracted resource \"{0}\"", file);
                }
            }
            catch (Exception e)
            {
                Utilities.WriteError("An error ocurred while extracting web resource \"{0}\"", file);
                Utilities.WriteLog(e);
            }
        }

        /// <summary>
        /// build.zip is expected in the folder returned by GetAssemblyPath.
        /// </summary>
        private string GetBuildZipPath()
        {
            return System.IO.Path.Combine(GetAssemblyPath(), "build.zip");
        }

        /// <summary>
        /// Loads javascript source in script tag into existing javascript source tag
        /// </summary>
        private static string LoadJavascriptSource(string page, string target, string content)
        {
            // Regex.Escape makes the tag match literally, e.g. target "js/app.js" matches only
            // <script src="js/app.js"></script>. Any other spacing or extra attribute leaves the
            // page unchanged.
            System.Text.RegularExpressions.Regex pattern = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape($"<script src=\"{target}\"></script>"));
            string replacement = $"<script>{content}</script>";
            // The count of 1 replaces only the first match. The content is returned from an
            // evaluator, so "$" sequences in it are kept as written.
            return pattern.Replace(page, m => replacement, 1);
        }
    }
}
