/*
 * Shows a one-time news splash. The constructor takes the current news from INewsService and
 * downloads its image, and notifications are raised only after the image decodes, so all fields
 * appear together. Either button logs an analytics event, appends the news Id to the NewsViewed
 * setting, clears state and sends an empty SplashScreenMessage.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Lunacy.Abstract;
using Lunacy.Base;
using Lunacy.DTO;
using Lunacy.Events;
using Lunacy.Imaging;
using Lunacy.IO;
using Lunacy.Logging;
using Lunacy.Mvvm;
using NewElrevo.Settings;

namespace NewElrevo.ViewModels.SplashScreens;

public class NewsViewModel : ViewModelBase, ISplashScreen
{
	private NewsData _news;

	public object Image { get; set; }
	public string Header => _news?.Header;
	public string Message => _news?.Message;
	public string ButtonText => _news?.ButtonText;

	public ICommand CloseCommand { get; }
	public ICommand SubscribeCommand { get; }

	public NewsViewModel()
	{
		CloseCommand = new RelayCommand(OnClose);
		SubscribeCommand = new RelayCommand(OnSubscribe);
		TryShowMessage();
	}

	private void OnClose()
	{
		BasicAnalytics.Default.Custom("news_rejected");

		IoC.Get<ISettingsService>().Update(ElrevoSettings.NewsViewed,
			x => x.Append(_news.Id).ToArray());
		_news = null;
		Image = null;
		Messenger.Default.Send(new SplashScreenMessage(null));
	}

	private void OnSubscribe()
	{
		BasicAnalytics.Default.Custom("news_accepted");

		IoC.Get<ILaunchService>().OpenUrlAsync(_news.ButtonUrl);
		IoC.Get<ISettingsService>().Update(ElrevoSettings.NewsViewed,
			x => x.Append(_news.Id).ToArray());
		_news = null;
		Image = null;
		Messenger.Default.Send(new SplashScreenMessage(null));
	}

	/// <summary>
	/// Started from the constructor without being awaited; any failure is logged here instead of
	/// reaching the caller.
	/// </summary>
	private async void TryShowMessage()
	{
		_news = IoC.Get<INewsService>().Data;
		try
		{
			using HttpClient client = new HttpClient();
			await using Stream stream = await client.GetStreamAsync(_news.ImageUrl);
			using MemoryStream ms = new MemoryStream();
			await stream.CopyToAsync(ms);
			// Rewinds so decoding reads the copied bytes from the start.
			ms.Position = 0;
			// Decoding runs on the thread pool.
			Image = await Task.Run(() => IoC.Get<IImageToolsService>().BitmapImageFromStream(ms));
		}
		catch (Exception e)
		{
			Logger.Log(e, "News       ");
			// On failure, neither the shown event nor any notification is raised.
			return;
		}

		BasicAnalytics.Default.Custom("news_shown");
		
		RaisePropertyChanged(nameof(Header), nameof(Message), nameof(ButtonText), nameof(Image));
	}
}
