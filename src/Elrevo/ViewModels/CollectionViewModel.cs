/*
 * Wraps one icon collection for the UI. It lazily renders up to four preview icons, adds icons
 * that are dropped, pasted or picked as SVG files, commits renames and fetches share links. The
 * icon getters queue rendering on a background scheduler, and a change notification follows on the
 * UI dispatcher once a drawing exists. Uploads clone the incoming icons and drop any whose Svg
 * text already exists in the collection. The rest are appended, then the index is saved and, when
 * authenticated, synced on a background task. Renames are held in _newName until the name is set
 * or the item is deselected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Velvotro.Core;
using Velvotro.Core.Extensions;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using Velvotro.Icons.Common.Model;
using Velvotro.Repository;
using Lunacy.Base;
using Lunacy.Mvvm;
using Lunacy.Threading;
using Elrevo.Common;
using Elrevo.Messages;
using Elrevo.Messages.FUE;
using Elrevo.Utils;

namespace Elrevo.ViewModels;

public class CollectionViewModel : ViewModelBase
{
	private readonly NewUserRepository _repository;

	private readonly ISyncService _syncService;

	/// <summary>
	/// Supplied by the owner and invoked after Collection.Name has been changed to the new name.
	/// </summary>
	private readonly Action<CollectionViewModel> _applyRename;

	private readonly Action<CollectionViewModel> _deleteCollection;

	private readonly CollectionsListViewModel _collectionsListViewModel;

	/// <summary>
	/// Cached preview images; null means not yet rendered, which makes the matching getter queue a
	/// render.
	/// </summary>
	private ImageSource _icon0;

	private ImageSource _icon1;

	private ImageSource _icon2;

	private ImageSource _icon3;

	private bool _isSelected;

	/// <summary>
	/// Pending name from the editor; null when no rename is waiting.
	/// </summary>
	private string _newName;

	public Collection Collection { get; protected set; }

	public ImageSource Icon0
	{
		get
		{
			// The first read returns null. When rendering finishes, "Icon0" is raised, the binding
			// reads again and gets the cached image. Reads made before the render finishes can
			// each queue another render, because the field stays null until the setter runs.
			if (_icon0 == null && Collection.Icons.Count > 0)
			{
				CreateBitmapSource(Collection.Icons[0], delegate(ImageSource x)
				{
					_icon0 = x;
				}, "Icon0");
			}
			return _icon0;
		}
		set
		{
			_icon0 = value;
		}
	}

	public ImageSource Icon1
	{
		get
		{
			if (_icon1 == null && Collection.Icons.Count > 1)
			{
				CreateBitmapSource(Collection.Icons[1], delegate(ImageSource x)
				{
					_icon1 = x;
				}, "Icon1");
			}
			return _icon1;
		}
		set
		{
			_icon1 = value;
		}
	}

	public ImageSource Icon2
	{
		get
		{
			if (_icon2 == null && Collection.Icons.Count > 2)
			{
				CreateBitmapSource(Collection.Icons[2], delegate(ImageSource x)
				{
					_icon2 = x;
				}, "Icon2");
			}
			return _icon2;
		}
		set
		{
			_icon2 = value;
		}
	}

	public ImageSource Icon3
	{
		get
		{
			if (_icon3 == null && Collection.Icons.Count > 3)
			{
				CreateBitmapSource(Collection.Icons[3], delegate(ImageSource x)
				{
					_icon3 = x;
				}, "Icon3");
			}
			return _icon3;
		}
		set
		{
			_icon3 = value;
		}
	}

	public ICommand UploadSvgCommand { get; }

	public ICommand SyncCollectionCommand { get; }

	public ICommand ShareCommand { get; }

	public ICommand DeleteCommand { get; }

	public ICommand CreateCollectionCommand { get; }

	public bool IsSelected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			_isSelected = value;
			RaisePropertyChanged("IsSelected");
			// Leaving the selection commits any pending rename.
			if (!_isSelected)
			{
				TryApplyRename();
			}
		}
	}

	public string ShortName
	{
		get
		{
			if (Collection?.Name != null)
			{
				// Truncates to 20 characters, so a 25-character name shows its first 20; a null
				// collection or name shows "Collection".
				if (Collection.Name.Length <= 20)
				{
					return Collection.Name;
				}
				return Collection.Name.Substring(0, 20);
			}
			return "Collection";
		}
	}

	public string Name
	{
		get
		{
			// A pending edit is shown ahead of the committed name.
			return _newName ?? Collection.Name ?? "";
		}
		set
		{
			_newName = value;
			RaisePropertyChanged("Name");
			// Each assignment tries to commit at once; TryApplyRename does nothing when the text
			// equals the current name.
			TryApplyRename();
		}
	}

	public string CtrlHotKey { get; set; }

	public CollectionViewModel(Collection collection, Action createCollection, Action syncCollections, Action<CollectionViewModel> deleteCollection, Action<CollectionViewModel> applyRename, CollectionsListViewModel collectionsListViewModel)
	{
		Collection = collection;
		_applyRename = applyRename;
		_collectionsListViewModel = collectionsListViewModel;
		_deleteCollection = deleteCollection;
		_repository = IoC.Get<NewUserRepository>();
		_syncService = IoC.Get<ISyncService>();
		CreateCollectionCommand = new RelayCommand(createCollection);
		DeleteCommand = new RelayCommand(OnDeleteExecute);
		SyncCollectionCommand = new RelayCommand(syncCollections);
		ShareCommand = new RelayCommand(OnShareCommand);
		UploadSvgCommand = new RelayCommand(OnUploadSvgFilesCommand);
	}

	private void OnDeleteExecute()
	{
		_deleteCollection(this);
	}

	public override string ToString()
	{
		return Collection.ToString();
	}

	public void ShowIcons()
	{
		// Clearing every cache and raising the properties makes the bindings reread, which queues
		// fresh renders.
		_icon0 = (_icon1 = (_icon2 = (_icon3 = null)));
		RaisePropertyChanged("Name", "Icon0", "Icon1", "Icon2", "Icon3");
	}

	public void UpdateColor()
	{
		// Re-renders only the single-colour icons among the first four; multicolour previews keep
		// their cached image.
		List<Icon> icons = Collection.Icons;
		if (icons.Count > 0 && !icons[0].IsMulticolor)
		{
			CreateBitmapSource(icons[0], delegate(ImageSource x)
			{
				_icon0 = x;
			}, "Icon0");
		}
		if (icons.Count > 1 && !icons[1].IsMulticolor)
		{
			CreateBitmapSource(icons[1], delegate(ImageSource x)
			{
				_icon1 = x;
			}, "Icon1");
		}
		if (icons.Count > 2 && !icons[2].IsMulticolor)
		{
			CreateBitmapSource(icons[2], delegate(ImageSource x)
			{
				_icon2 = x;
			}, "Icon2");
		}
		if (icons.Count > 3 && !icons[3].IsMulticolor)
		{
			CreateBitmapSource(icons[3], delegate(ImageSource x)
			{
				_icon3 = x;
			}, "Icon3");
		}
	}

	private void CreateBitmapSource(Icon icon, Action<ImageSource> setter, string propName)
	{
		LifoPriorityScheduler.BelowNormal.AddAction(delegate
		{
			// The source is picked in order: SvgS text, then Svg text, then the icon object
			// itself.
			ImageSource drawingImage = ((icon.SvgS != null) ? SvgToDrawingConverter.GetDrawingImage(icon.IsMulticolor, new StringReader(icon.SvgS)) : ((icon.Svg == null) ? SvgToDrawingConverter.GetDrawingImage(icon) : SvgToDrawingConverter.GetDrawingImage(icon.IsMulticolor, new StringReader(icon.Svg))));
			if (drawingImage != null)
			{
				setter(drawingImage);
				// The setter runs on the scheduler thread, and the notification is marshalled to
				// the UI dispatcher at Loaded priority.
				Application.Current.Dispatcher.BeginInvoke((Action)delegate
				{
					RaisePropertyChanged(propName);
				}, DispatcherPriority.Loaded);
			}
		});
	}

	public void HandleDrop(IDataObject data)
	{
		string[] formats = data.GetFormats();
		// The internal icon format is checked first, so an icon drag is handled as icons rather
		// than as files.
		if (formats.Contains("icons8svg"))
		{
			IconViewModel[] icons = data.GetData("icons8svg") as IconViewModel[];
			UploadIcons(icons.Select(i => i.Icon));
		}
		else if (formats.Contains(DataFormats.FileDrop) || formats.Contains("FileName"))
		{
			// FileDrop is preferred over "FileName"; a null result reaches UploadSvg, which then
			// does nothing.
			string[] fileNames = (data.GetData(DataFormats.FileDrop) ?? data.GetData("FileName")) as string[];
			UploadSvg(fileNames?.Select(f => new FileInfo(f)));
		}
		Messenger.Default.Send(new RegisterToStoreInCloudMessage());
	}

	public async void Paste(IconViewModel[] serviceCopiedIcons)
	{
		UploadIcons(serviceCopiedIcons.Select(i => i.Icon));
		// UploadIcons returns void and is not awaited here, so this message follows a fixed 500 ms
		// wait rather than the end of the upload.
		await Task.Delay(500);
		Messenger.Default.Send(new CollectionSelectedMessage(Collection));
	}

	private void OnUploadSvgFilesCommand()
	{
		IEnumerable<FileInfo> svgFiles = FileSystemHelper.GetSvgFilesByDialog();
		UploadSvg(svgFiles);
	}

	private async void UploadSvg(IEnumerable<FileInfo> svgFiles)
	{
		if (svgFiles != null)
		{
			try
			{
				// The query is returned unevaluated, so GetIconFromFile actually runs when
				// UploadIcons enumerates it inside its own Task.Run.
				IEnumerable<Icon> newIcons = await Task.Run(() => from x in svgFiles
					select FileSystemHelper.GetIconFromFile(x.FullName));
				UploadIcons(newIcons);
			}
			catch (Exception)
			{
			}
		}
	}

	public async void UploadIcons(IEnumerable<Icon> newIcons)
	{
		if (newIcons == null)
		{
			return;
		}
		try
		{
			IEnumerable<Icon> clones = await Task.Run(() => CloneAndSelectIcons(ref newIcons));
			List<Icon> cleanIcons = clones.ToList();
			// After the await, the list is appended on the caller's context, before the save and
			// sync start.
			Collection.Icons.AddRange(cleanIcons);
			// Saving and syncing run without being awaited, so the preview refresh and selection
			// message do not wait for them.
			Task.Run(delegate
			{
				if (Icons8Core.IsAuthentificated)
				{
					_syncService.AddIconsToCollection(cleanIcons.ToArray(), Collection);
				}
				_repository.SaveIconsIndex();
			}).DoNotWait();
			ShowIcons();
			Messenger.Default.Send(new CollectionSelectedMessage(Collection));
		}
		catch (Exception)
		{
		}
	}

	private List<Icon> CloneAndSelectIcons(ref IEnumerable<Icon> newIcons)
	{
		newIcons = newIcons.Select(CloneIconForCollection);
		if (Collection.Icons != null)
		{
			// Compares clones, whose Svg is already loaded, by text. Example: if the collection
			// holds "A" and "A" and "B" arrive, only "B" is kept. Duplicates within the incoming
			// batch are not compared with each other.
			newIcons = newIcons.Where(x => Collection.Icons.All(y => x.Svg != y.Svg));
		}
		return newIcons.ToList();
	}

	private static Icon CloneIconForCollection(Icon icon)
	{
		// A fresh Guid id keeps the clone distinct from the source icon.
		Icon clone = icon.Clone(Guid.NewGuid().ToString());
		// When the SVG text is not in memory, it is read from the repository. SvgS is read only
		// when the index records a non-zero length for it.
		if (!clone.IsSvgDataLoaded)
		{
			clone.Svg = IconsApp.Repo.GetIconString(icon, getVariationIfPossible: true);
			if (icon.IconIndex.SvgSLength > 0)
			{
				clone.SvgS = IconsApp.Repo.GetIconString(icon, getVariationIfPossible: false);
			}
		}
		return clone;
	}

	private void TryApplyRename()
	{
		// _newName is cleared before the callback, so Name then reads the committed collection
		// name.
		if (_newName != null && _newName != Collection.Name)
		{
			Collection.Name = _newName;
			_newName = null;
			_applyRename(this);
		}
	}

	private async void OnShareCommand()
	{
		// A cached link is copied straight away, with no server call.
		if (Collection.Link != null)
		{
			ClipboardHelper.SetText(Collection.Link);
			return;
		}
		if (!(await TryGetShareLink()))
		{
			// The message offers TryGetShareLink as a retry; when ResultTask yields false, nothing
			// is copied.
			NoConnectionMessage noConnectionMessage = new NoConnectionMessage("We cannot get a share link from the server", TryGetShareLink);
			Messenger.Default.Send(noConnectionMessage);
			if (!(await noConnectionMessage.ResultTask))
			{
				return;
			}
		}
		ClipboardHelper.SetText(Collection.Link);
	}

	private Task<bool> TryGetShareLink()
	{
		return Task.Run(delegate
		{
			// Runs on a pool thread; a non-null link is cached on the collection for later shares.
			string link = _syncService.ShareCollection(Collection);
			if (link != null)
			{
				Collection.Link = link;
				return true;
			}
			return false;
		});
	}

	/// <summary>
	/// Takes plain paths, unlike UploadSvg, which takes FileInfo objects.
	/// </summary>
	public async void AddIcons(string[] svgFiles)
	{
		try
		{
			IEnumerable<Icon> newIcons = await Task.Run(() => from x in svgFiles
				select FileSystemHelper.GetIconFromFile(x));
			UploadIcons(newIcons);
		}
		catch (Exception)
		{
		}
	}
}
