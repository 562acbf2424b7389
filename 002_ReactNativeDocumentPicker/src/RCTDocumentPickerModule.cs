using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.ReactNative;
using Microsoft.ReactNative.Managed;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace RNDocumentPicker
{
  internal sealed class RCTDocumentPickerModule
  {
    /// <summary>
    /// Lets the person choose files of the option's "type" list (every type when it has none),
    /// several when "allowMultiSelection" is true, and resolves each file's uri, name, type and
    /// size.
    /// </summary>
    public async Task<JSValue> Pick(JSValue options)
    {
      var picker = new FileOpenPicker();
      foreach (var type in options["type"].AsArray())
      {
        picker.FileTypeFilter.Add(type.AsString());
      }
      if (picker.FileTypeFilter.Count == 0)
      {
        picker.FileTypeFilter.Add("*");
      }

      IReadOnlyList<StorageFile> files = options["allowMultiSelection"].AsBoolean()
        ? await picker.PickMultipleFilesAsync()
        : await picker.PickSingleFileAsync() is StorageFile file ? new[] { file } : Array.Empty<StorageFile>();
      if (files.Count == 0)
      {
        throw new Exception("User canceled document picker");
      }

      var results = new JSValueArray();
      foreach (var picked in files)
      {
        var properties = await picked.GetBasicPropertiesAsync();
        results.Add(new JSValueObject
        {
          { "uri", new Uri(picked.Path).AbsoluteUri },
          { "name", picked.Name },
          { "type", picked.ContentType },
          { "size", properties.Size },
        });
      }
      return results;
    }

    public async Task<JSValue> PickDirectory()
    {
      var folder = await new FolderPicker().PickSingleFolderAsync();
      if (folder == null)
      {
        throw new Exception("User canceled directory picker");
      }
      return new JSValueObject { { "uri", new Uri(folder.Path).AbsoluteUri } };
    }
  }

  internal static class TaskExtensions
  {
    /// <summary>
    /// Settles the JS promise once the task ends: resolve with its result, reject with its error.
    /// </summary>
    public static void ContinueWith<T>(this Task<T> task, IJSValueWriter writer, MethodResultCallback resolve, MethodResultCallback reject)
    {
      var promise = new ReactPromise<T>(writer, resolve, reject);
      task.ContinueWith(done =>
      {
        if (done.IsFaulted)
        {
          promise.Reject(new ReactError { Exception = done.Exception.InnerException });
        }
        else
        {
          promise.Resolve(done.Result);
        }
      });
    }
  }
}
