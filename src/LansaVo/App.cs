/*
 * Acts as the application shell. It builds one page whose root grid stacks a content area (header,
 * scanner bar, forms, footer) under full-screen overlays and dialogs. It wires the login, site
 * selection, order selection and workflow forms to handlers that call Api, taking the user from
 * sign-in through site choice to starting, persisting, submitting or cancelling workflow jobs.
 * Offline requests live in persisted keys (Length, Begin, End and one entry per index) guarded by
 * Api.RequestQueueSemaphore. State is static, so OnStart must create CrossStorage and CrossBarcode
 * before Init wires handlers and builds views.
 */
using Akavache;
using LansaVo.Components;
using LansaVo.Datatier;
using LansaVo.Datatier.Maindefs;
using LansaVo.Datatier.Messages;
using LansaVo.Dialogs;
using LansaVo.Forms;
using LansaVo.Interfaces;
using LansaVo.Modals;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Firebase.Analytics;

namespace LansaVo;

public class App : Application
{
  /// <summary>
  /// Set only while the 'Order Not Found' alert raised by a scan is open, so a later scan can
  /// dismiss that alert instead of being ignored like scans under other dialogs.
  /// </summary>
  private static bool DisplayingAlertForScan;
  public static IStyleable      TopLevelStyleable;
  /// <summary>
  /// Compared against the server's minimum version for the platform in CheckAppVersion, after both
  /// pass through Utils.ParseVersion.
  /// </summary>
  public static string          Version            = "1.0";

  /// <summary>
  /// Created in OnStart; queue entries, the persisted workflow, the session token, preferences and
  /// the scanner device name all go through its Secure or LocalMachine stores.
  /// </summary>
  public static ICrossStorage   CrossStorage;
  public static CrossBarcode    CrossBarcode;

  /// <summary>
  /// Set from the sign-in response and cleared by Logout; the global menu offers Logout only while
  /// it is non-null.
  /// </summary>
  public static User_client     CurrentUser;
  private static SiteUser       _currentSiteUser;
  /// <summary>
  /// Starts as the full site list from sign-in; choosing a site narrows it in place to that one
  /// site, and GetReferences loads entities for the IDs held here.
  /// </summary>
  public static List<string>    CurrentUserSiteIDs       = new List<string>();
  public static List<SiteUser>  CurrentUserSiteUsers     = new List<SiteUser>();
  public static List<SiteUserPermission> CurrentUserPermissions = new List<SiteUserPermission>();

  /// <summary>
  /// Its token is captured by the fade loop of the latest ShowForm call; the next call cancels it
  /// so an older fade stops changing a form that has been replaced.
  /// </summary>
  private static CancellationTokenSource _showFormCancellationTokenSource = null;

  static App _app;
  /// <summary>
  /// Tracks the form transition in ShowForm; ShowModal also rewrites it around a modal, and
  /// ContentGrid.SetForm reads it to move the title handler off the outgoing form.
  /// </summary>
  static Form _previousForm;
  static Form _currentForm;
  static ContentPage _contentPage;
  static Grid _rootGrid;
  static ContentGrid _contentGrid;

  static AlertDialog _alertDialog;
  static CancelableLoadingDialog _cancelableLoadingDialog;
  static ChoiceListDialog _choiceListDialog;
  static ColoredAlertDialog _coloredAlertDialog;
  static EntryDialog _entryDialog;
  static public PaidPerformanceAmountDialog PaidPerformanceAmountDialog;

  static LoginForm _loginForm;
  static QualityOrderSelectionForm _qualityOrderSelectionForm;
  static QualityOrderWorkflowForm _qualityOrderWorkflowForm;
  static SiteSelectionForm _siteSelectionForm;
  /// <summary>
  /// Each Init*Form method appends its form here as it creates it.
  /// </summary>
  static List<Form> _forms = new List<Form>();

  /// <summary>
  /// Setting a non-null site user also applies its locale and timezone codes; setting null, as
  /// Logout does, leaves the last locale and timezone in place.
  /// </summary>
  public static SiteUser CurrentSiteUser
  {
    get => _currentSiteUser;
    set
    {
      _currentSiteUser = value;

      if (value is null) return;

      Locales.SetCurrentLocaleCode(value.localeCode);
      Timezones.SetCurrentTimezoneCode(value.timezoneCode);
    }
  }

  /// <summary>
  /// Resolves a service from the MAUI handler's container; it throws before the app handler and its
  /// context exist and, through GetRequiredService, when T is not registered.
  /// </summary>
  public static T GetService<T>()
  {
    var provider = Current?.Handler?.MauiContext?.Services
                    ?? throw new InvalidOperationException("The DI container is not yet available.");
    return provider
      .GetRequiredService<T>();
  }

  public static ImageViewerOverlay  ImageViewerOverlay   { get; private set; }
  public static LoadingOverlay      LoadingOverlay       { get; private set; }
  /// <summary>
  /// Both read the workflow form's current state, so they only make sense after a workflow has been
  /// shown or restored.
  /// </summary>
  public static string              CurrentQualityOrderID => _qualityOrderWorkflowForm.QualityOrder._id;
  public static List<AlternatePart> CurrentAlternateParts => _qualityOrderWorkflowForm.AlternateParts;
  public static Form                CurrentForm           => _currentForm;
  public static double              Height                => _contentPage.Height;
  public static double              Width                 => _contentPage.Width;

  /// <summary>
  /// Last workflow stored by PersistWorkflow; the factory yields null when nothing is stored, which
  /// TryToShowPersistedQualityWorkflow and ClearPersistedWorkflow test for.
  /// </summary>
  public static Task<QualityOrder> PersistedQualityOrder =>
    CrossStorage.LocalMachine.GetObject<QualityOrder>( "App.Current.QualityOrder", () => null );

  public static Task<QualityOrderWorkflow> PersistedQualityOrderWorkflow =>
    CrossStorage.LocalMachine.GetObject<QualityOrderWorkflow>( "App.Current.QualityOrderWorkflow", () => null );

  /// <summary>
  /// Builds only the root grid and page; overlays, dialogs and forms are created later in Init, so
  /// nothing may use them until OnStart has run it. RebuildRootGrid stacks every layer into the
  /// first row.
  /// </summary>
  public App()
  {
    Akavache.Registrations.Start("LansaVo");

    _app = this;
    _rootGrid = new Grid
    {
      ColumnSpacing=0, RowSpacing=0,
      ColumnDefinitions = ViewUtils.ColumnDefinitions( GridLength.Star ),
      RowDefinitions    = ViewUtils.RowDefinitions( GridLength.Star, GridLength.Auto ),
      IsClippedToBounds = true,
      SafeAreaEdges = SafeAreaEdges.All
    };

    var contentPage = new FormPage { Content = _rootGrid };
    _contentPage = contentPage;

    MainPage = contentPage;
    // The size handler uses a null-conditional because the page can resize before Init has created
    // the choice list dialog.
    _contentPage.SizeChanged += HandleContentPageSizeChanged;
  }

  /// <summary>
  /// CrossStorage is created before anything else because the stored server address, the vacuum and
  /// everything Init does read it; when no address is saved the current Api.ServerAddress stays.
  /// </summary>
  protected override async void OnStart()
  {
    CrossStorage  = new CrossStorage();

    Api.ServerAddress  = await CrossStorage.Secure.GetObject<string>("Api.ServerAddress", () => Api.ServerAddress);
    CrossBarcode       = new Droid.CrossBarcodeImpl();
    await CrossStorage.Vacuum();

    Init();
  }

  /// <summary>
  /// Flushes pending storage writes when the app goes to the background.
  /// </summary>
  protected override async void OnSleep()
  {
    base.OnSleep();

    await CrossStorage.Flush();
  }

  /// <summary>
  /// Runs once per start. Handlers are attached before the views exist, which is why
  /// HandlePreferencesChanged checks _contentGrid for null. The root grid is built before
  /// LoadRequestQueue so the footer badge it updates exists, rebuilt afterwards, and only then is
  /// the login form shown and the version checked against the server.
  /// </summary>
  async void Init()
  {
    // Attached before the stored preferences are assigned, so a change event raised by that
    // assignment is saved and applied as well.
    Preferences.Changed       += HandlePreferencesChanged;
    Preferences.CurrentPreferencesStruct = await CrossStorage.Secure.GetObject<Preferences.PreferencesStruct>( "Preferences", () => Preferences.CurrentPreferencesStruct );

    Api.IsProcessingQueueChanged    += HandleApiIsProcessingQueueChanged;
    Api.ProcessQueueRequest         += HandleApiProcessQueueRequest;
    Api.ProcessQueuedRequestCompleted += HandleApiProcessQueuedRequestCompleted;
    Api.ProcessQueueChanged         += HandleApiProcessQueueChanged;
    Api.IsThrottlingRequestsChanged += HandleApiThrottlingRequestsChanged;
    Api.ProcessSaveRequestToDisk    += HandleSaveRequestToDisk;
    Api.ProcessLoadNext             += HandleProcessLoadNext;
    CrossConnectivity.Current.ConnectivityChanged += HandleConnectivityChanged;

    ImageViewerOverlay                 = new ImageViewerOverlay
    {
      HorizontalOptions = LayoutOptions.FillAndExpand,
      VerticalOptions   = LayoutOptions.FillAndExpand,
      IsVisible         = false
    };

    LoadingOverlay                     = new LoadingOverlay
    {
      HorizontalOptions = LayoutOptions.FillAndExpand,
      VerticalOptions   = LayoutOptions.FillAndExpand,
      IsVisible         = false
    };

    _alertDialog                  = new AlertDialog();
    _cancelableLoadingDialog      = new CancelableLoadingDialog();
    _choiceListDialog             = new ChoiceListDialog();
    _coloredAlertDialog           = new ColoredAlertDialog();
    _entryDialog                  = new EntryDialog();

    PaidPerformanceAmountDialog   = new PaidPerformanceAmountDialog();

    _contentGrid = new ContentGrid();
    _contentGrid.HeaderBar.ShowGlobalMenu              = HandleHeaderBarShowGlobalMenu;
    _contentGrid.CrossBarcodeActionBar.Tapped          = HandleCrossBarcodeActionBarTapped;
    // The bar starts in the not-connected state; HandleCrossBarcodeConnected hides it and
    // HandleCrossBarcodeDisconnected shows this message again.
    _contentGrid.CrossBarcodeActionBar.Show( "Scanner not connected, tap to connect", Styles.CurrentTheme.CrossBarcodeScannerNotConnected, Colors.White );
    _contentGrid.FooterBar.ConnectionBadge.IsConnected = Api.IsConnected;
    _contentGrid.FooterBar.ConnectionBadgeTapped       = HandleFooterBarConnectionBadgeTapped;
    _contentGrid.FooterBar.RequestQueueBadgeTapped     = HandleFooterBarRequestBadgeTapped;

    CrossBarcode.Connected                             += HandleCrossBarcodeConnected;
    CrossBarcode.Disconnected                          += HandleCrossBarcodeDisconnected;
    CrossBarcode.Scan                                  += HandleAppCrossBarcodeScan;

    RebuildRootGrid();
    InitForms();
    InitEntities();
    Styles.RefreshStyles();
    // The simulate-scan button follows developer mode here and again in HandlePreferencesChanged.
    _contentGrid.FooterBar.SimulateScanIconButton.IsVisible = Preferences.IsDeveloperMode;

    // Hands the first persisted offline request back to Api before anyone logs in.
    await LoadRequestQueue();

    RebuildRootGrid();
    await ShowForm( _loginForm );
    await CheckAppVersion();
  }

  void InitForms()
  {
    InitLoginForm();
    InitQualityOrderSelectionForm();
    InitQualityOrderWorkflowForm();
    InitSiteSelectionForm();
  }

  static void InitLoginForm()
  {
    _forms.Add( _loginForm = new LoginForm() );

    _loginForm.Login += HandleLoginFormLogin;
  }

  /// <summary>
  /// Loads runner product references through the generic list loader, taking the items from each
  /// response's references field.
  /// </summary>
  static async Task InitReferences()
  {
    await References.LoadList<GetRunnerProductReferencesRequest,
                              GetRunnerProductReferencesResponse,
                              RunnerProductReference>(
      res => res.references
    );
  }

  /// <summary>
  /// These registrations let GetReferences, ShowQualityOrderWorkflowForm, UpdateDropLocation and
  /// ClearCurrentQualityOrderBarcode call Entities.GetEntities, GetEntity and UpdateEntity for
  /// these types, so this must run before any of them.
  /// </summary>
  static void InitEntities()
  {
    // register the entity handlers
    Entities.RegisterHandler(new Entities.GetEntityHandler<GetQualityOrderRequest, GetQualityOrderResponse, QualityOrder>());
    Entities.RegisterHandler(new Entities.GetEntitiesHandler<GetQualityDropLocationsForMobileRequest, GetQualityDropLocationsForMobileResponse, QualityDropLocation>(item => item._id));
    Entities.RegisterHandler(new Entities.GetEntitiesHandler<GetQualityAlternatePartReasonsForMobileRequest, GetQualityAlternatePartReasonsForMobileResponse, QualityAlternatePartReason>(item => item._id));
    Entities.RegisterHandler(new Entities.GetEntitiesHandler<GetQualityPartStatusesForMobileRequest, GetQualityPartStatusesForMobileResponse, QualityPartStatus>(item => item._id));
    Entities.RegisterHandler(new Entities.UpdateEntityHandler<UpdateQualityOrderRequest, UpdateQualityOrderResponse, QualityOrder>());
    Entities.RegisterHandler(new Entities.UpdateEntityHandler<UpdateQualityOrderWorkflowJobRequest, UpdateQualityOrderWorkflowJobResponse, QualityOrderWorkflowJob>());
  }

  void InitQualityOrderSelectionForm()
  {
    _forms.Add( _qualityOrderSelectionForm = new QualityOrderSelectionForm() );

    _qualityOrderSelectionForm.QualityOrderSelected = HandleQualityOrderSelectionFormQualityOrderSelected;
    _qualityOrderSelectionForm.UpdateQualityOrders  = HandleQualityOrderSelectionFormUpdateQualityOrders;
  }

  void InitQualityOrderWorkflowForm()
  {
    _forms.Add( _qualityOrderWorkflowForm = new QualityOrderWorkflowForm() );

    _qualityOrderWorkflowForm.Cancel           = HandleQualityOrderWorkflowFormCancel;
    _qualityOrderWorkflowForm.Persist          = HandleQualityOrderWorkflowFormPersist;
    _qualityOrderWorkflowForm.Submit           = HandleQualityOrderWorkflowFormSubmit;
    _qualityOrderWorkflowForm.UseAlternatePart = HandleQualityOrderWorkflowFormUseAlternatePart;
  }

  void InitSiteSelectionForm()
  {
    _forms.Add( _siteSelectionForm = new SiteSelectionForm() );

    _siteSelectionForm.SiteSelected += HandleSiteSelectionFormSiteSelected;
  }

  /// <summary>
  /// Api may raise this off the UI thread, so the badge change is marshalled to the main thread;
  /// every footer badge update in this class follows that pattern.
  /// </summary>
  static void HandleApiIsProcessingQueueChanged( bool isProcessingQueue )
  {
    Device.BeginInvokeOnMainThread( () => { _contentGrid.FooterBar.RequestQueueBadge.IsBusy = isProcessingQueue; } );
  }

  /// <summary>
  /// Puts each request Api hands over into its in-memory queue with priority 1.
  /// </summary>
  static async Task HandleApiProcessQueueRequest( Request requestToQueue, AsyncPriorityQueue<Request> queue )
  {
    queue.Enqueue(requestToQueue, 1);
  }

  static async Task HandleSaveRequestToDisk( Request requestToSave )
  {
    await SaveRequestToDisk(requestToSave);
  }

  /// <summary>
  /// Removes the head of the persisted queue after Api has processed it. Example: Begin 3, Length 2
  /// deletes entry 3 and stores Begin 4, Length 1; the next call deletes entry 4, Length reaches 0,
  /// and End and Begin both go back to 0 so the next save starts at key 0. With Length already 0
  /// nothing is written and the badge shows 0.
  /// </summary>
  static async Task HandleApiProcessQueueChanged()
  {
    var length      = await CrossStorage.LocalMachine.GetObject<int>( "Api.RequestQueue.Length", () => 0 );

    if (length > 0)
    {
      var begin      = await CrossStorage.LocalMachine.GetObject<int>( "Api.RequestQueue.Begin", () => 0 );
      var currentKey = begin;
      begin++;

      var key        = $"Api.RequestQueue.{currentKey}";

      // Only the head key is removed; entries behind it keep their index until their turn.
      await CrossStorage.LocalMachine.InvalidateObject<Request>(key);

      length--;

      if ( length == 0 )
      {
        await CrossStorage.LocalMachine.InsertObject<int>( "Api.RequestQueue.End",    0 );

        begin = 0;
        Console.WriteLine("We finished the queue and reset to zero.");
      }

      await CrossStorage.LocalMachine.InsertObject<int>( "Api.RequestQueue.Length", length );
      await CrossStorage.LocalMachine.InsertObject<int>( "Api.RequestQueue.Begin",  begin  );

      // Flushed at once so the advanced Begin survives an abrupt exit; otherwise the same entry
      // would be loaded again on the next start.
      await CrossStorage.Flush();

      Console.WriteLine($"We read and saved the begin: {begin} and length: {length}");
    }

    // invalidate request queue badge
    Device.BeginInvokeOnMainThread(() =>
    {
      _contentGrid.FooterBar.RequestQueueBadge.Count = length;
    });
  }

  /// <summary>
  /// Api asks for the next persisted request after finishing one, since LoadRequestQueue hands over
  /// only the head entry per call.
  /// </summary>
  static async Task HandleProcessLoadNext()
  {
    await LoadRequestQueue();
  }

  /// <summary>
  /// Reports the response's ok flag back to Api as the completion result.
  /// </summary>
  static async Task<bool> HandleApiProcessQueuedRequestCompleted( Response response, AsyncPriorityQueue<Request> queue )
  {
    return response.ok;
  }

  /// <summary>
  /// Marks the queue badge as errored while Api throttles requests and clears it when throttling
  /// stops.
  /// </summary>
  static void HandleApiThrottlingRequestsChanged( bool throttling )
  {
    Device.BeginInvokeOnMainThread(() =>
    {
      _contentGrid.FooterBar.RequestQueueBadge.IsErrored = throttling;
    });
  }

  /// <summary>
  /// Only a regained connection matters: it reloads the head of the persisted queue so syncing
  /// resumes, while losing the connection does nothing here.
  /// </summary>
  static async void HandleConnectivityChanged( object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e )
  {
    if ( !e.IsConnected ) return;

    await LoadRequestQueue();
  }

  static void HandleContentPageSizeChanged( object sender, EventArgs args )
  {
    _choiceListDialog?.UpdateListViewHeight();
  }

  static void HandleCrossBarcodeConnected( object sender, EventArgs e )
  {
    _contentGrid.CrossBarcodeActionBar.Hide();
  }

  static void HandleCrossBarcodeDisconnected( object sender, EventArgs e )
  {
    _contentGrid.CrossBarcodeActionBar.Show( "Scanner not connected, tap to connect", Styles.CurrentTheme.CrossBarcodeScannerNotConnected, Colors.White );
  }

  /// <summary>
  /// Scans are ignored while any other dialog is open. If the open dialog is the 'Order Not Found'
  /// alert from an earlier scan, that alert is cancelled and the new barcode is looked up instead.
  /// Only the order selection form reacts to scans.
  /// </summary>
  static async void HandleAppCrossBarcodeScan( object sender, CrossBarcode.ScanEventArgs e )
  {
    if ( Dialog.IsDialogVisible && !DisplayingAlertForScan ) return;
    if ( Dialog.IsDialogVisible && DisplayingAlertForScan ) Dialog.CancelCurrentDialog();

    if ( CurrentForm is QualityOrderSelectionForm )
    {
      // Matches on the order number or, for internal transfers, also on
      // brokeredFromQualityOrderNumber, so scanning the number an order was brokered from finds
      // the transfer order.
      var qualityOrder = _qualityOrderSelectionForm.QualityOrders.Find( i => i.number == e.Barcode || ( i.isInternalTransferFrom && i.brokeredFromQualityOrderNumber == e.Barcode ) );
      if ( qualityOrder == null )
      {
        // The flag brackets only the awaited alert, so a scan arriving while it is shown can
        // replace it.
        DisplayingAlertForScan = true;
        await DisplayAlert( "Order Not Found", $"The order with number {e.Barcode} is not currently in your list.", "OK" );
        DisplayingAlertForScan = false;
        return;
      }

      await ShowQualityOrderWorkflowForm( qualityOrder );
    }
  }

  static async void HandleCrossBarcodeActionBarTapped( object sender, EventArgs eventArgs )
  {
    await ConnectCrossBarcode();
  }

  /// <summary>
  /// In developer mode a tap toggles a simulated disconnect on both the badge and Api; otherwise
  /// the tap does nothing.
  /// </summary>
  static async void HandleFooterBarConnectionBadgeTapped( object sender, EventArgs e )
  {
    if ( !Preferences.IsDeveloperMode )
    {
      return;
    }

    var connectionBadge = _contentGrid.FooterBar.ConnectionBadge;
    connectionBadge.IsFakeDisconnected = !connectionBadge.IsFakeDisconnected;
    Api.IsFakeDisconnected             = connectionBadge.IsFakeDisconnected;
  }

  /// <summary>
  /// Reads the count from persisted storage. A count of 1 gives 'change', while 0 or 3 give
  /// 'changes'. The last queue error is appended only to the pending message, so it is not shown
  /// when the count is 0.
  /// </summary>
  static async void HandleFooterBarRequestBadgeTapped( object sender, EventArgs e )
  {
    var pendingCount = await CrossStorage.LocalMachine.GetObject<int>( "Api.RequestQueue.Length", () => 0 );
    var s = pendingCount == 1 ? "" : "s";
    var msg = $"You currently have {pendingCount} unsynced change{s}.\n\nThe change{s} will be synced once a WiFi or cell network connection has been established.";

    if ( Api.FailedQueuedRequestErrorMessage != null )
    {
      msg += $"\n\nERROR: {Api.FailedQueuedRequestErrorMessage}";
    }

    await DisplayAlert( pendingCount > 0 ? "Unsynced Changes" : "All Changes Synced", pendingCount > 0 ? msg : "No changes to sync.", "OK" );
  }

  /// <summary>
  /// The menu depends on the form: refresh, sorting and, with more than one site, site change on
  /// the order list; drop location and, when the order has a barcode, barcode clearing on the
  /// workflow form; scanner disconnect when connected; preferences always; logout when signed in.
  /// </summary>
  static async void HandleHeaderBarShowGlobalMenu( object sender, EventArgs eventArgs )
  {
    var updateDropLocationChoice = new ChoiceListDialogChoice( "Update Drop Location" );
    var disconnectScannerChoice  = new ChoiceListDialogChoice( "Disconnect Scanner" );
    var refreshOrders            = new ChoiceListDialogChoice( "Refresh Orders" );
    var changeSite               = new ChoiceListDialogChoice( "Change Site" );
    var clearBarcode             = new ChoiceListDialogChoice( "Clear Barcode" );
    var preferences              = new ChoiceListDialogChoice( "Preferences" );
    var logoutChoice             = new ChoiceListDialogChoice( "Logout" );

    // Stays null off the order list; the comparison with it below then never matches because the
    // picked choice is never null.
    ChoiceListDialogChoice changeSortingChoice = null;
    var choices = new List<ChoiceListDialogChoice>();

    if ( CurrentForm == _qualityOrderSelectionForm )
    {
      choices.Add( refreshOrders );
      changeSortingChoice = new ChoiceListDialogChoice( "Change Sorting" );
      choices.Add( changeSortingChoice );
    }

    if ( CurrentForm == _qualityOrderSelectionForm && CurrentUserSiteUsers.Count > 1 ) choices.Add( changeSite );

    if ( CurrentForm == _qualityOrderWorkflowForm ) choices.Add( updateDropLocationChoice );
    if ( CurrentForm == _qualityOrderWorkflowForm && !string.IsNullOrEmpty( _qualityOrderWorkflowForm.QualityOrder.barcode ) ) choices.Add( clearBarcode );

    if ( CrossBarcode.IsConnected ) choices.Add( disconnectScannerChoice );

    choices.Add( preferences );

    if ( CurrentUser != null ) choices.Add( logoutChoice );

    // A cancelled dialog returns null, and a result with nothing selected also ends the handler
    // with nothing done.
    var result = await DisplayChoiceListDialog( choices, new ChoiceListDialogShowOptions { AcceptText = null, CancelText = "Cancel", IsMultiSelect = false, IsSorted = false, ShowFilter = false } );
    
    var menuChoice = result?.FirstOrDefault( i => i.Selected );

    if ( menuChoice == null ) return;

    if ( menuChoice == updateDropLocationChoice )
    {
      await UpdateDropLocation();
    }
    else if ( menuChoice == disconnectScannerChoice )
    {
      CrossBarcode.Disconnect();
      // Forgetting the saved device name stops login from reconnecting to it automatically.
      await CrossStorage.Secure.InvalidateObject<string>( "App.ScannerDeviceName" );
    }
    else if ( menuChoice == refreshOrders )
    {
      await ShowQualityOrderSelectionForm();
    }
    else if ( menuChoice == changeSortingChoice )
    {
      var qualityOrders = _qualityOrderSelectionForm.QualityOrders;
      var sortList = _qualityOrderSelectionForm.sorter.sortList;
      var oldSorter = _qualityOrderSelectionForm.sorter;

      var changeSortModal = new ChangeSortModal(sortList, qualityOrders, oldSorter);

      await ShowModal<ModalFormResult>(changeSortModal);
    }
    else if ( menuChoice == changeSite )
    {
      await ShowForm( _siteSelectionForm );
    }
    else if ( menuChoice == clearBarcode )
    {
      await ClearCurrentQualityOrderBarcode();
    }
    else if ( menuChoice == preferences )
    {
      await ShowModal<ModalFormResult>(new PreferencesModal());
    }
    else if ( menuChoice == logoutChoice && CurrentForm == _qualityOrderWorkflowForm )
    {
      // Logging out from the workflow form first cancels the running job on the server.
      LogoutAfterCancellingQualityOrderWorkflowJob();
    }
    else if ( menuChoice == logoutChoice )
    {
      Logout();
    }
  }

  /// <summary>
  /// Stores or forgets the identifier, signs in and keeps the session data, stopping if no site has
  /// job kinds. It then saves the session token, connects the scanner when one was saved or on iOS,
  /// and either resumes a persisted workflow or routes to the order list (one site) or site
  /// selection (several).
  /// </summary>
  static async void HandleLoginFormLogin( object sender, LoginForm.LoginEventArgs e )
  {
    LoadingOverlay.Show( "Logging In" );

    // An empty identifier is never stored; unchecking Remember Me removes any stored one, and the
    // flag itself is saved either way.
    if ( e.Identifier != "" && e.RememberMe ) await CrossStorage.Secure.InsertObject( "LoginForm.Identifier", e.Identifier );
    if ( !e.RememberMe )                      await CrossStorage.Secure.InvalidateObject<string>( "LoginForm.Identifier" );
    await CrossStorage.Secure.InsertObject( "LoginForm.RememberMe", e.RememberMe );

    await CrossStorage.Secure.Flush();

    var signInResult = await Api.SignIn( e.Identifier, e.Password );

    // A clock mismatch gets extra guidance whose wording differs between Android and other
    // platforms.
    if ( !signInResult.ok && signInResult.code == ErrorCode.clientTimestampOutOfSync )
    {
      LoadingOverlay.Hide();

      var dateTimeSettingsMessage = DeviceInfo.Platform == DevicePlatform.Android ? "Would you like to open the date and time settings to adjust this?"
                                    : "Would you like to open settings to adjust this? You'll need to go to \"General > Date & Time\" then ensure either \"Set Automatically\" is turned on, or that the time is set correctly.";

      await DisplayAlert( "Login Failed", $"{signInResult.message}\n\n{dateTimeSettingsMessage}", "YES", "NO" );
      return;
    }

    if ( !signInResult.ok )
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Login Failed", signInResult.message, "OK" );
      return;
    }

    // The sign-in lists replace the previous values wholesale, and GetSiteUsersWithJobKinds
    // filters the site users just assigned.
    CurrentUser              = signInResult.user;
    CurrentUserSiteIDs       = signInResult.site_ids;
    CurrentUserSiteUsers     = signInResult.siteUsers;
    CurrentUserPermissions   = signInResult.permissions;
    var siteUsersWithJobKinds = GetSiteUsersWithJobKinds();

    // With no site offering job kinds the user cannot work, so any persisted workflow is discarded
    // and the session ends without a confirmation prompt.
    if ( siteUsersWithJobKinds.Count == 0 )
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Unable to Continue", "You don't have any sites with job types.", "OK" );
      await ClearPersistedWorkflow();
      Logout( false );
      return;
    }

    _loginForm.ClearFields();

    // The session token is stored only after the job-kind check has passed.
    await CrossStorage.Secure.InsertObject( "Api.SessionToken", signInResult.sessionToken );
    await CrossStorage.Secure.Flush();

    LoadingOverlay.Update( "Finishing Login" );

    // On Android the scanner is reconnected only if a device name was saved earlier; iOS always
    // tries.
    if ( ( await CrossStorage.Secure.GetObject<string>( "App.ScannerDeviceName", () => null ) ) != null || DeviceInfo.Platform == DevicePlatform.iOS )
      await ConnectCrossBarcode();

    // With a single site, references are loaded now for all IDs from sign-in; with several,
    // loading waits for HandleSiteSelectionFormSiteSelected. A failed load has already logged out.
    if ( siteUsersWithJobKinds.Count == 1 && !await GetReferences() ) return;

    // A persisted workflow that can still be resumed wins over normal routing; otherwise its
    // stored state and pending photo files are cleared.
    if ( await TryToShowPersistedQualityWorkflow() )
    {
      LoadingOverlay.Hide();
      return;
    }

    await ClearPersistedWorkflow();

    if ( siteUsersWithJobKinds.Count == 1 )
    {
      LoadingOverlay.Hide();
      CurrentSiteUser = siteUsersWithJobKinds[0];
      await ShowQualityOrderSelectionForm();
    }
    else
    {
      LoadingOverlay.Hide();
      await ShowForm( _siteSelectionForm );
    }
  }

  /// <summary>
  /// Clears cached references, then loads product references and the part status, drop location and
  /// alternate part reason entities for CurrentUserSiteIDs. Any exception logs out without
  /// confirmation and returns false, and both callers stop on false.
  /// </summary>
  static async Task<bool> GetReferences()
  {
    LoadingOverlay.Update( "Loading References" );

    try
    {
      References.Clear();

      await InitReferences();

      await Entities.GetEntities<QualityPartStatus                >(CurrentUserSiteIDs, false);
      await Entities.GetEntities<QualityDropLocation              >(CurrentUserSiteIDs, false);
      await Entities.GetEntities<QualityAlternatePartReason       >(CurrentUserSiteIDs, false);
    }
    catch (Exception ex)
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Error", ex.Message, "OK" );
      Logout(false);
      return false;
    }

    return true;
  }

  /// <summary>
  /// Saves the whole preferences struct to secure storage on every change. _contentGrid is null
  /// when this fires during Init before the views exist. Styles are rebuilt only when the theme
  /// name actually differs.
  /// </summary>
  static async void HandlePreferencesChanged( object sender, Preferences.ChangedEventArgs e )
  {
    await CrossStorage.Secure.InsertObject( "Preferences", e.PreferencesStruct );
    await CrossStorage.Secure.Flush();

    if ( _contentGrid != null ) _contentGrid.FooterBar.SimulateScanIconButton.IsVisible = Preferences.IsDeveloperMode;

    if ( Styles.CurrentThemeName != Preferences.ThemeName )
    {
      Styles.CurrentThemeName = Preferences.ThemeName;
      Styles.RefreshStyles();
    }
  }

  static async void HandleQualityOrderSelectionFormQualityOrderSelected( object sender, QualityOrderSelectionForm.QualityOrderSelectedEventArgs e )
    => await ShowQualityOrderWorkflowForm( e.QualityOrder, true );

  /// <summary>
  /// Reloads orders at the form's request, passing its overlay choice and follow-up callback
  /// through.
  /// </summary>
  static async void HandleQualityOrderSelectionFormUpdateQualityOrders( object sender, QualityOrderSelectionForm.UpdateQualityOrdersEventArgs e )
    => await ShowQualityOrderSelectionForm( e.ShowLoadingOverlay, e.AndThen );

  /// <summary>
  /// The job is cancelled on the server first; if that fails the workflow form stays open and
  /// nothing local is cleared. On success the event is logged, the persisted workflow and its
  /// unsent photo files are removed, and the order list is reloaded.
  /// </summary>
  static async void HandleQualityOrderWorkflowFormCancel( object sender, QualityOrderWorkflowForm.CommonEventArgs e )
  {
    LoadingOverlay.Show( "Cancelling Job" );

    var qualityOrderId = e.QualityOrderWorkflow.qualityOrder_id;
    var response       = await Api.CancelQualityOrderWorkflowJob( qualityOrderId );

    LoadingOverlay.Hide();

    if ( !response.ok )
    {
      await DisplayAlert("Error", response.message, "OK" );
      return;
    }

    var osName          = DeviceInfo.Current.Platform.ToString();
    var qualityOrderWorkflowJobId = e.QualityOrderWorkflowJob._id;

    LogFirebaseEvent( "cancelJob", new Dictionary<string, object> { { "qualityOrderId", qualityOrderId }, { "jobId", qualityOrderWorkflowJobId }, { "osName", osName } } );

    await ClearPersistedWorkflow();
    await ShowQualityOrderSelectionForm();
  }

  /// <summary>
  /// The workflow form calls this to save its progress, which TryToShowPersistedQualityWorkflow can
  /// resume after the next login.
  /// </summary>
  static Task HandleQualityOrderWorkflowFormPersist( QualityOrder qualityOrder, QualityOrderWorkflow qualityOrderWorkflow )
    => PersistWorkflow( qualityOrder, qualityOrderWorkflow );

  /// <summary>
  /// SubmitQualityOrderWorkflowJob leaves the loading overlay up on success, so each branch here
  /// hides it. The user goes back to the list when the workflow is complete, the submitted job is
  /// still incomplete, or the next current job is missing or outside the site user's job kinds;
  /// otherwise the next job starts in place.
  /// </summary>
  static async void HandleQualityOrderWorkflowFormSubmit( object sender, QualityOrderWorkflowForm.CommonEventArgs e )
  {
    var response = await SubmitQualityOrderWorkflowJob( e.QualityOrder, e.QualityOrderWorkflow, e.QualityOrderWorkflowJob );
    if ( response == null ) return; // error probably has already been handled

    var currentQualityOrderWorkflowJobId = response.qualityOrder.currentQualityOrderWorkflowJob_id;
    var jobs                  = response.qualityOrderWorkflow.qualityOrderWorkflowJobs;

    if ( response.qualityOrderWorkflow.isComplete )
    {
      LoadingOverlay.Hide();
      await ShowQualityOrderSelectionForm();
      return;
    }

    // A submitted job that the response still marks incomplete returns the user to the list; a job
    // absent from the response falls through to the next checks.
    var submittedJob = jobs.Find( j => j._id == e.QualityOrderWorkflowJob._id );
    if ( submittedJob != null && !submittedJob.isComplete )
    {
      LoadingOverlay.Hide();
      await ShowQualityOrderSelectionForm();
      return;
    }

    var currentJob = jobs.Find( j => j._id == currentQualityOrderWorkflowJobId );
    if ( currentJob == null || !CurrentSiteUser.HasJobKind( currentJob.qualityJobKind_id ) )
    {
      LoadingOverlay.Hide();
      await ShowQualityOrderSelectionForm();
      return;
    }

    var osName              = DeviceInfo.Current.Platform.ToString();
    var qualityOrderWorkflowJobId     = e.QualityOrderWorkflowJob._id;
    var qualityOrderId                = e.QualityOrder._id;
    LogFirebaseEvent( "submitJob", new Dictionary<string, object> { { "qualityOrderId", qualityOrderId }, { "jobId", qualityOrderWorkflowJobId }, { "osName", osName } } );

    LoadingOverlay.Update( "Starting Next Job" );
    // The overlay flag is false because the 'Starting Next Job' overlay is already showing and is
    // hidden right after.
    await ShowQualityOrderWorkflowForm( e.QualityOrder, false );
    LoadingOverlay.Hide();
  }

  /// <summary>
  /// Submits the current job, then asks the server to attach the alternate part. A response without
  /// an order means the request is pending; an order carrying an exceptionMessage is reported.
  /// Otherwise the new workflow and alternate parts are fetched and, if the user may do the new
  /// current job, the workflow form is reloaded with them.
  /// </summary>
  static async void HandleQualityOrderWorkflowFormUseAlternatePart( object sender, QualityOrderWorkflowForm.UseAlternatePartEventArgs e )
  {
    var submitResponse = await SubmitQualityOrderWorkflowJob( e.QualityOrder, e.QualityOrderWorkflow, e.QualityOrderWorkflowJob );
    if ( submitResponse == null ) return; // error already handled

    // CurrentQualityOrderID still reads the order held by the workflow form, which the submit step
    // did not replace.
    var response = await Api.UseAlternatePartForQualityOrder( CurrentQualityOrderID, e.AlternatePartID, e.Reason, e.AlternatePartReasonID, CurrentSiteUser._id );
    if ( !response.ok )
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Error", response.message, "OK" );
      return;
    }

    if ( response.qualityOrder == null )
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Alternate Part Requested", "Your request to use an alternate part has been submitted.", "OK" );
      await ShowQualityOrderSelectionForm();
      return;
    }

    var qualityOrder = response.qualityOrder;
    if ( !string.IsNullOrWhiteSpace( qualityOrder.exceptionMessage ) )
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Alternate Part Exception", qualityOrder.exceptionMessage, "OK" );
      await ShowQualityOrderSelectionForm();
      return;
    }

    var workflowResponse = await Api.GetQualityOrderWorkflow( qualityOrder._id );
    if ( !workflowResponse.ok )
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Error", workflowResponse.message, "OK" );
      return;
    }

    var qualityOrderWorkflow = workflowResponse.qualityOrderWorkflow;
    if ( qualityOrderWorkflow == null )
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Error", "The requested workflow doesn't exist.", "OK" );
      await ShowQualityOrderSelectionForm();
      return;
    }

    var alternatePartsResponse = await Api.GetAlternatePartsForWorkOrder( qualityOrder.site_id, qualityOrder.workOrderNumber );
    if ( !alternatePartsResponse.ok )
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Error", alternatePartsResponse.message, "OK" );
      await ShowQualityOrderSelectionForm();
      return;
    }

    var currentQualityOrderWorkflowJobId = qualityOrder.currentQualityOrderWorkflowJob_id;
    var currentJob         = qualityOrderWorkflow.qualityOrderWorkflowJobs.Find( j => j._id == currentQualityOrderWorkflowJobId );

    // The list is shown before the alert here, so the message appears over the order list.
    if ( currentJob == null || !CurrentSiteUser.HasJobKind( currentJob.qualityJobKind_id )  )
    {
      LoadingOverlay.Hide();
      await ShowQualityOrderSelectionForm();
      await DisplayAlert( "Alternate Part Attached", "The alternate part has been attached. You do not have permission to perform the first job in its workflow.", "OK" );
      return;
    }

    // The form's state is set before ShowForm and Draw, which render from it.
    _qualityOrderWorkflowForm.QualityOrder     = qualityOrder;
    _qualityOrderWorkflowForm.QualityOrderWorkflow = qualityOrderWorkflow;
    _qualityOrderWorkflowForm.AlternateParts   = alternatePartsResponse.alternateParts;

    await ShowForm( _qualityOrderWorkflowForm );
    _qualityOrderWorkflowForm.Draw();

    LoadingOverlay.Hide();
    await DisplayAlert( "Alternate Part Attached", "The alternate part has been attached, and the new job has been started.", "OK" );
  }

  /// <summary>
  /// Narrows CurrentUserSiteIDs in place to the chosen site, so references and entities are loaded
  /// only for that site; a failed load has already logged out.
  /// </summary>
  static async void HandleSiteSelectionFormSiteSelected( object sender, SiteSelectionForm.SiteSelectedEventArgs e )
  {
    CurrentSiteUser = e.SiteUser;

    CurrentUserSiteIDs.Clear();
    CurrentUserSiteIDs.Add( e.SiteUser.site_id );

    if ( !await GetReferences() ) return;
    await ShowQualityOrderSelectionForm();
  }

  /// <summary>
  /// Reports through the login form: a failed fetch or an unparsable version gives FailedToCheck, a
  /// current version below the minimum gives NeedsUpdate, and anything else gives UpdateToDate.
  /// Android compares against the Android setting and every other platform against the iOS one.
  /// </summary>
  public static async Task CheckAppVersion()
  {
    LoadingOverlay.Show( "Checking for app updates" );

    var response = await Api.GetSystemSettings();

    LoadingOverlay.Hide();

    if ( !response.ok )
    {
      _loginForm.UpdateVersionUI( LoginForm.VersionCheckState.FailedToCheck, "Failed to check for app updates. Please make sure you're online." );
      return;
    }

    var minAppVersion   = Device.RuntimePlatform == "Android" ? response.systemSettings.lansaVoAndroidVersion : response.systemSettings.lansaVoIOSVersion;
    long currentVersion = 0;
    long minimumVersion = 0;

    // Each parse has its own handler so the login form can say which version could not be read.
    try
    {
      currentVersion = Utils.ParseVersion(Version);
    }
    catch ( Exception _ )
    {
      _loginForm.UpdateVersionUI( LoginForm.VersionCheckState.FailedToCheck, "Failed to parse version number." );
      return;
    }

    try
    {
      minimumVersion = Utils.ParseVersion(minAppVersion);
    }
    catch ( Exception _ )
    {
      _loginForm.UpdateVersionUI( LoginForm.VersionCheckState.FailedToCheck, "Failed to parse latest version number." );
      return;
    }

    if ( currentVersion < minimumVersion )
    {
      _loginForm.UpdateVersionUI( LoginForm.VersionCheckState.NeedsUpdate, $"Required app version is {minAppVersion}\n\nYou must update to continue." );
      return;
    }

    _loginForm.UpdateVersionUI( LoginForm.VersionCheckState.UpdateToDate, "" );
  }

  /// <summary>
  /// Needs the workflow form to hold an order. After confirmation the update sends the field name
  /// with old and new values, and the returned order replaces the form's copy before the header is
  /// redrawn. The finally block hides the overlay on both outcomes, including after the error
  /// alert.
  /// </summary>
  public static async Task ClearCurrentQualityOrderBarcode()
  {
    if ( !( await DisplayAlert( "Clear Barcode", "Are you sure you'd like to clear the current barcode?", "YES", "NO" ) ) )
      return;

    try
    {
      var qualityOrder = _qualityOrderWorkflowForm.QualityOrder;

      LoadingOverlay.Show( "Clearing Barcode" );

      var updatedQualityOrder = await Entities.UpdateEntity<QualityOrder>( qualityOrder._id, new UpdateFieldData( nameof( QualityOrder.barcode ), qualityOrder.barcode, "" ) );

      _qualityOrderWorkflowForm.QualityOrder = updatedQualityOrder;
      _qualityOrderWorkflowForm.DrawHeader();
    }
    catch ( Exception e )
    {
      await DisplayAlert( "Error", e.Message, "OK" );
    }

    finally
    {
      LoadingOverlay.Hide();
    }
  }

  /// <summary>
  /// Undoes DebugPaintUi by making every view under the page transparent, then reapplies styles.
  /// </summary>
  public static void ClearDebugPaintUi()
  {
    ViewUtils.EachView(_contentPage, element => element.BackgroundColor = Colors.Transparent );
    Styles.RefreshStyles();
  }

  /// <summary>
  /// Deletes the local photo files still listed as pending on any job of the stored workflow, then
  /// removes both stored keys and flushes. Files already uploaded were dropped from those lists and
  /// renamed to their file IDs, so they are not deleted here.
  /// </summary>
  static async Task ClearPersistedWorkflow()
  {
    var persistedQualityOrderWorkflow = await PersistedQualityOrderWorkflow;

    if (persistedQualityOrderWorkflow != null)
    {
      var allFileNamesToUpload = persistedQualityOrderWorkflow.qualityOrderWorkflowJobs.SelectMany( i => i.FileNamesToUpload );

      foreach ( var fileName in allFileNamesToUpload )
      {
        await CrossStorage.DeleteFile( fileName );
      }
    }

    await CrossStorage.LocalMachine.InvalidateObject<QualityOrder>(        "App.Current.QualityOrder" );
    await CrossStorage.LocalMachine.InvalidateObject<QualityOrderWorkflow>("App.Current.QualityOrderWorkflow" );

    await CrossStorage.Flush();
  }

  /// <summary>
  /// Does nothing when already connected, and iOS connects without a device name. Elsewhere it
  /// loops: use the saved device name or let the user pick one from GetDeviceNames, saving it
  /// before connecting. Bluetooth off or missing forgets the saved name and stops; any other
  /// failure asks to retry, and NO also forgets the name.
  /// </summary>
  static async Task ConnectCrossBarcode()
  {
    if (CrossBarcode.IsConnected) return;

    if ( DeviceInfo.Platform == DevicePlatform.iOS )
    {
      await CrossBarcode.Connect();
      return;
    }

    while ( true )
    {
      LoadingOverlay.Show("Connecting to scanner");

      var tryConnectingAgain = false;
      var deviceName = "";

      try
      {
        deviceName = await CrossStorage.Secure.GetObject<string>( "App.ScannerDeviceName", () => null );
        if ( deviceName != null )
        {
          await CrossBarcode.Connect(deviceName);
        }
        else
        {
          var scanners = CrossBarcode.GetDeviceNames();
          // No devices to choose from ends the attempt; the finally block still hides the overlay.
          if (scanners.Count == 0)
          {
             await DisplayAlert("No Scanners", "Please connect a scanner and try again.", "OK");
             return;
          }

          var choices = scanners
            .Select( dn => new ChoiceListDialogChoice { Text=dn } )
            .ToList();

          var result =
            await DisplayChoiceListDialog( choices,
                                           new()
                                           {
                                             AcceptText=null, CancelText="Cancel", IsMultiSelect=false, IsSorted=false,
                                             ShowFilter=false, TitleText="Select Scanner"
                                           })
            ??
            Enumerable.Empty<ChoiceListDialogChoice>();

          var selectedResult = result.FirstOrDefault( i => i.Selected );
          if ( selectedResult == null )
          {
            return;
          }

          // The name is saved before connecting, so a failed connect answered with YES retries
          // this same device.
          deviceName = selectedResult.Text;
          await CrossStorage.Secure.InsertObject( "App.ScannerDeviceName", deviceName );
          await CrossBarcode.Connect(deviceName);
        }
      }

      catch (CrossBarcode.BluetoothAdapterNotEnabled e)
      {
        await DisplayAlert("Scanner Connection Failed", $"{e.Message}\n\nPlease enable bluetooth to make use of a scanner.", "OK");
        await CrossStorage.Secure.InvalidateObject<string>( "App.ScannerDeviceName" );
      }

      catch (CrossBarcode.BluetoothAdapterNotFound e)
      {
        await DisplayAlert("Scanner Connection Failed", $"{e.Message}\n\nA device with bluetooth is required to connect to a scanner.", "OK");
        await CrossStorage.Secure.InvalidateObject<string>( "App.ScannerDeviceName" );
      }

      catch (Exception e)
      {
        var result = await DisplayAlert("Scanner Connection Failed", $"Failed to connect to '{deviceName}'.\n\n{e.Message}\n\nWould you like to try connecting to this device again?", "YES", "NO");
        if (result) tryConnectingAgain = true;
        else { await CrossStorage.Secure.InvalidateObject<string>( "App.ScannerDeviceName" ); }
      }

      finally { LoadingOverlay.Hide(); }

      // Every path except a YES to the retry question leaves the loop.
      if (!tryConnectingAgain) return;
    }
  }

  /// <summary>
  /// Gives every view under the page a random background colour; ClearDebugPaintUi undoes it.
  /// </summary>
  public static void DebugPaintUi()
  {
    ViewUtils.EachView(_contentPage, element => element.BackgroundColor = Utils.RandomColor());
  }

  /// <summary>
  /// Drops site users without any quality job kind; login, routing and workflow restore all work
  /// from this filtered list.
  /// </summary>
  public static List<SiteUser> GetSiteUsersWithJobKinds()
  {
    return CurrentUserSiteUsers.Where( siteUser => siteUser.qualityJobKindIDs.Count > 0 ).ToList();
  }

  /// <summary>
  /// Hands the head of the persisted queue to Api.RequestQueue while holding the queue semaphore,
  /// so it never overlaps SaveRequestToDisk. Only one entry is read per call; later ones follow
  /// through ProcessLoadNext. The badge always shows the stored length, and an empty queue releases
  /// the semaphore and returns.
  /// </summary>
  static async Task LoadRequestQueue()
  {
    Api.RequestQueueSemaphore.WaitOne();

    var length = await CrossStorage.LocalMachine.GetObject<int>( "Api.RequestQueue.Length", () => 0 );

    Device.BeginInvokeOnMainThread( () => _contentGrid.FooterBar.RequestQueueBadge.Count = length );

    if ( length == 0 )
    {
      Api.RequestQueueSemaphore.Release();
      return;
    }

    var begin       = await CrossStorage.LocalMachine.GetObject<int>( "Api.RequestQueue.Begin", () => 0 );
    var requestJson = await CrossStorage.LocalMachine.GetObject<string>( $"Api.RequestQueue.{begin}", () => "" );

    Console.WriteLine($"We're adding {begin}, which is {requestJson} to the request queue.");

    var unreadable = false;
    try
    {
      // Api.RequestQueue.SingleRequestFromJson receives the stored JSON of the head entry; any
      // exception it throws marks the entry as unreadable.
      Api.RequestQueue.SingleRequestFromJson( requestJson );
    }
    catch ( Exception e )
    {
      // a request that can't be read back is dropped, so the ones behind it are sent
      Console.WriteLine($"We dropped {begin}, which we couldn't read: {e.Message}");
      // Runs while this method still holds the semaphore; HandleApiProcessQueueChanged does not
      // wait on it, so removing the head here cannot block.
      await HandleApiProcessQueueChanged();
      unreadable = true;
    }

    Api.RequestQueueSemaphore.Release();

    // The semaphore is released before recursing because the recursive call waits on it again;
    // each pass drops one unreadable entry, so recursion stops at a readable entry or an empty
    // queue.
    if ( unreadable ) await LoadRequestQueue();
  }

  /// <summary>
  /// With confirm false the prompt is skipped, as after failed reference loads or a cancelled job.
  /// Clears the user fields, disconnects the scanner and drops the session token from Api and
  /// secure storage before showing login; the persisted workflow is left for the next login to
  /// resume or clear.
  /// </summary>
  public static async void Logout( bool confirm=true )
  {
    if (confirm && !( await DisplayAlert( "Confirm Logout", "Are you sure you'd like to log out?", "YES", "NO" ) ))
      return;

    CurrentUser            = null;
    CurrentUserSiteIDs     = new List<string>();
    CurrentUserSiteUsers   = new List<SiteUser>();
    CurrentUserPermissions = new List<SiteUserPermission>();
    // Null skips the locale and timezone update in the setter.
    CurrentSiteUser       = null;

    CrossBarcode.Disconnect();

    Api.ClearSessionToken();

    ResetForms();
    await CrossStorage.Secure.InvalidateObject<string>( "Api.SessionToken" );
    await CrossStorage.Secure.Vacuum();
    await CrossStorage.Secure.Flush();

    await ShowForm( _loginForm );
  }

  /// <summary>
  /// Warns with the form's change count: 1 gives 'Your 1 change will be discarded.' and 3 gives
  /// 'Your 3 changes will be discarded.' The job is cancelled on the server first; on failure the
  /// user stays logged in on the workflow form. Only after success are the stored workflow and its
  /// files cleared and logout done without a second prompt.
  /// </summary>
  public static async void LogoutAfterCancellingQualityOrderWorkflowJob()
  {
    var changeCount = _qualityOrderWorkflowForm.ChangeCount;
    var logoutMessage = "Are you sure you'd like to log out?";

    if ( changeCount > 0 )
    {
      logoutMessage = $"{logoutMessage} Your {changeCount} change{(changeCount == 1 ? "" : "s")} will be discarded.";
    }

    var result = await DisplayAlert( "Confirm Logout", logoutMessage, "YES", "NO" );

    if ( !result ) return;

    LoadingOverlay.Show( "Cancelling Job" );

    var qualityOrderId = _qualityOrderWorkflowForm.QualityOrder._id;
    var response       = await Api.CancelQualityOrderWorkflowJob( qualityOrderId );

    LoadingOverlay.Hide();

    if ( !response.ok )
    {
      await DisplayAlert("Error", response.message, "OK" );
      return;
    }

    var osName = DeviceInfo.Current.Platform.ToString();
    LogFirebaseEvent( "cancelJob", new Dictionary<string, object> { { "qualityOrderId", qualityOrderId }, { "osName", osName } } );

    await ClearPersistedWorkflow();
    Logout(false);
  }

  /// <summary>
  /// Both keys are written and flushed together; the submit path calls this after each delete and
  /// upload so progress already made is kept if a later step fails.
  /// </summary>
  static async Task PersistWorkflow( QualityOrder qualityOrder, QualityOrderWorkflow qualityOrderWorkflow )
  {
    await CrossStorage.LocalMachine.InsertObject<QualityOrder>(        "App.Current.QualityOrder",         qualityOrder         );
    await CrossStorage.LocalMachine.InsertObject<QualityOrderWorkflow>("App.Current.QualityOrderWorkflow", qualityOrderWorkflow );
    await CrossStorage.Flush();
  }

  /// <summary>
  /// Clears first so repeated calls add no duplicates. Every layer shares row 0 and later children
  /// draw above earlier ones, so the colored alert dialog is topmost and the content grid lowest.
  /// </summary>
  static void RebuildRootGrid()
  {
    _rootGrid.Children.Clear();

    ViewUtils.GridAddRow( _rootGrid, 0, _contentGrid                );
    ViewUtils.GridAddRow( _rootGrid, 0, ImageViewerOverlay          );
    ViewUtils.GridAddRow( _rootGrid, 0, LoadingOverlay              );
    ViewUtils.GridAddRow( _rootGrid, 0, _choiceListDialog           );
    ViewUtils.GridAddRow( _rootGrid, 0, _entryDialog                );
    ViewUtils.GridAddRow( _rootGrid, 0, PaidPerformanceAmountDialog);
    ViewUtils.GridAddRow( _rootGrid, 0, _alertDialog                );
    ViewUtils.GridAddRow( _rootGrid, 0, _cancelableLoadingDialog    );
    ViewUtils.GridAddRow( _rootGrid, 0, _coloredAlertDialog );

  }

  static void ResetForms()
  {
  }

  /// <summary>
  /// Appends a request at the End index under the queue semaphore. Example: an empty queue (End 0,
  /// Length 0) writes Api.RequestQueue.0 and stores End 1, Length 1; a second save writes key 1 and
  /// stores End 2, Length 2. The flush happens before release so the entry is on disk before
  /// another queue operation starts.
  /// </summary>
  static async Task SaveRequestToDisk( Request request )
  {
    Api.RequestQueueSemaphore.WaitOne();

    var length     = await CrossStorage.LocalMachine.GetObject<int>( "Api.RequestQueue.Length", () => 0 );
    var end        = await CrossStorage.LocalMachine.GetObject<int>( "Api.RequestQueue.End",    () => 0 );
    var key        = $"Api.RequestQueue.{end}";
    end++;

    var requestJson = Api.RequestQueue.SingleRequestToJson( request );

    await CrossStorage.LocalMachine.InsertObject<string>( key, requestJson );

    length++;

    await CrossStorage.LocalMachine.InsertObject<int>( "Api.RequestQueue.Length", length );
    await CrossStorage.LocalMachine.InsertObject<int>( "Api.RequestQueue.End",    end    );

    await CrossStorage.Flush();

    Device.BeginInvokeOnMainThread( () => _contentGrid.FooterBar.RequestQueueBadge.Count = length );

    Console.WriteLine($"We wrote and saved the end: {end} and length: {length}");

    Api.RequestQueueSemaphore.Release();
  }

  /// <summary>
  /// Switches the content area to form on the main thread: hides and removes the previous form,
  /// places the new one through ContentGrid.SetForm and awaits its Show. Showing the same form
  /// again still hides, removes and re-adds it, but keeps its opacity and skips the fade.
  /// </summary>
  static async Task ShowForm( Form form, bool fadeNewFormIn = true )
  {
    // cancel a fade in that is still running when the form changes
    if ( _showFormCancellationTokenSource != null && _showFormCancellationTokenSource.IsCancellationRequested == false )
    {
      _showFormCancellationTokenSource.Cancel();
    }

    _showFormCancellationTokenSource = new CancellationTokenSource();

    var cancellationToken = _showFormCancellationTokenSource.Token;

    await Utils.RunOnMainThread( async () =>
    {
      if ( form == null ) throw new Exception( "No form was passed" );

      _previousForm = _currentForm;
      _currentForm  = form;

      if ( _previousForm != null && form != _previousForm )
      {
        // A different previous form is made invisible at once, before its Hide is awaited.
        _previousForm.Opacity   = 0;
        _previousForm.IsVisible = false;
      }

      if ( _previousForm != null )
      {
        await _previousForm.Hide();
        _contentGrid.Grid.Children.Remove( _previousForm );
      }

      _contentGrid.SetForm( form );

      if ( form != _previousForm ) form.Opacity = 0;
      if ( !fadeNewFormIn ) form.Opacity = 1;

      form.IsVisible = true;

      await form.Show();

      if ( form == _previousForm || !fadeNewFormIn ) return;

      // Not awaited: ShowForm completes once Show has finished, while opacity keeps stepping until
      // done or until a newer ShowForm cancels the token.
      Task.Run( async () =>
      {
        // 250 ms over 10 steps gives 25 ms per step, with opacity going 0.1, 0.2 … 1.0.
        var duration = 250u;
        var step     = 0u;
        var steps    = 10u;
        var stepLength = duration / steps;

        while ( step < steps && !cancellationToken.IsCancellationRequested )
        {
          step++;
          await form.FadeTo( (float)step / steps, stepLength );
        }

        return;
      } );
    } );
  }

  /// <summary>
  /// Returns a default result without showing anything when the current form's base type name
  /// contains ModalForm, so modals do not stack. _currentForm is nulled before each ShowForm call
  /// so ShowForm neither hides nor removes the form underneath. The modal slides up from the
  /// display height over 250 ms and back down before the previous form is shown again without a
  /// fade.
  /// </summary>
  public static async Task<TResult> ShowModal<TResult>(ModalForm<TResult> modal)
    where TResult : ModalFormResult, new()
  {
    if ( _currentForm.GetType().BaseType.Name.Contains("ModalForm") )
      return new TResult();

    // A transparent full-size view added to the content grid for the modal's lifetime and removed
    // at the end.
    var overlayContentView = new ContentView
    {
      BackgroundColor = Colors.Transparent,
      HorizontalOptions = LayoutOptions.FillAndExpand,
      VerticalOptions = LayoutOptions.FillAndExpand
    };

    _contentGrid.Grid.Children.Add(overlayContentView);

    // Perform starts before the modal is on screen; its task is awaited only after the slide-in.
    var task = modal.Perform();

    modal.TranslationY = DeviceDisplay.Current.MainDisplayInfo.Height;

    var previousForm = _currentForm;

    _currentForm = null;

    await ShowForm(modal, false);

    await modal.TranslateTo(0, 0, 250);

    if (previousForm != null)
    {
      previousForm.IsVisible = false;
    }

    // ShowForm set _previousForm to null because _currentForm was null, so it is restored here for
    // the cleanup below.
    _previousForm = previousForm;

    var result = await task;

    // Cleared again so the ShowForm after the slide-down does not treat the modal as a previous
    // form; the modal is removed by hand instead.
    _currentForm = null;

    previousForm.IsVisible = true;

    await modal.TranslateTo(0, DeviceDisplay.Current.MainDisplayInfo.Height, 250);
    await modal.Hide();

    // The previous form is taken out of the grid and shown again, which adds it back through
    // SetForm.
    _contentGrid.Grid.Children.Remove(_previousForm);

    await ShowForm(_previousForm, false);

    _contentGrid.Grid.Children.Remove(overlayContentView);
    _contentGrid.Grid.Children.Remove(modal);

    return ( TResult ) result;
  }

  /// <summary>
  /// Fetches the site user's orders. If one has an ownerUser_id equal to the current site user's
  /// ID, it goes straight into that order's workflow; otherwise the list is shown. andThen runs on
  /// all three paths, including the error path, and the overlay is hidden only when this call
  /// showed it.
  /// </summary>
  static async Task ShowQualityOrderSelectionForm( bool showLoadingOverlay=true, Func<int> andThen=null )
  {
    if ( showLoadingOverlay ) LoadingOverlay.Show( "Fetching Orders" );

    var qualityOrdersForSiteUserResponse = await Api.GetQualityOrdersForSiteUser( CurrentSiteUser._id );
    if ( !qualityOrdersForSiteUserResponse.ok & showLoadingOverlay ) LoadingOverlay.Hide();
    if ( !qualityOrdersForSiteUserResponse.ok ) { await DisplayAlert( "Error", qualityOrdersForSiteUserResponse.message, "OK" ); andThen?.Invoke(); return; }

    var qualityOrder = qualityOrdersForSiteUserResponse.qualityOrders.Find( i => i.ownerUser_id == CurrentSiteUser._id );

    if ( qualityOrder == null & showLoadingOverlay )
      LoadingOverlay.Hide();

    if ( qualityOrder == null )
    {
      _qualityOrderSelectionForm.QualityOrders = qualityOrdersForSiteUserResponse.qualityOrders;
      await ShowForm( _qualityOrderSelectionForm );
      andThen?.Invoke();
      return;
    }

    // Passes true so the workflow start shows and hides its own 'Starting Workflow' overlay.
    await ShowQualityOrderWorkflowForm( qualityOrder, true );

    if ( showLoadingOverlay ) LoadingOverlay.Hide();
    andThen?.Invoke();
  }

  /// <summary>
  /// Submits the job, then deletes removed photos and uploads new ones, persisting after each step.
  /// Any failure shows an error and returns null; success leaves the loading overlay up for the
  /// caller to hide. With a connection, the persisted queue is nudged before the stored workflow is
  /// cleared.
  /// </summary>
  static async Task<SubmitQualityOrderWorkflowJobResponse> SubmitQualityOrderWorkflowJob( QualityOrder qualityOrder, QualityOrderWorkflow workflow, QualityOrderWorkflowJob job )
  {
    var penalties            = new List<QualityOrderWorkflowJobPenalty>();
    var fileCounts           = new Dictionary<string, long>();

    // fileCounts tells the server how many file IDs to allocate per entity: always the job, and
    // each question only when it has files. Example: a job with 2 files, question A with 1 and
    // question B with 0 gives {job: 2, A: 1}.
    fileCounts.Add( job._id, job.FileNamesToUpload.Count );
    var questionsWithFileNamesToUpload = new List<QualityOrderWorkflowJobQuestion>();

    foreach ( var question in job.qualityOrderWorkflowJobQuestions )
    {
      var qCount = question.FileNamesToUpload.Count;

      if ( qCount != 0 )
      {
        questionsWithFileNamesToUpload.Add( question );
        fileCounts.Add( question._id, qCount );
      }
    }

    LoadingOverlay.Show( "Submitting Changes" );

    // Only approvals whose _id is still null are sent; penalties go as an empty list, and the
    // workflow's lastUpdatedTimestamp goes with the job.
    var submitResponse = await Api.SubmitQualityOrderWorkflowJob( CurrentSiteUser._id, Utils.NowMilliseconds(), workflow.qualityOrder_id, job, workflow.qualityOrderApprovals.Where( a => a._id.isIDNull() ).ToList(), penalties, workflow.lastUpdatedTimestamp, fileCounts );

    if ( !submitResponse.ok )
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Error", submitResponse.message, "OK" );
      return null;
    }

    // One set for the job's own removals plus one per question with removals; job removals and two
    // such questions show 'Deleting photo set 1 of 3' through '3 of 3'.
    var photoSetsToDeleteCount = job.PhotoFileIDsToRemove.Count != 0 ? 1 : 0;
    var questionsWithFileIDsToRemove = job.qualityOrderWorkflowJobQuestions.Where(question => question.PhotoFileIDsToRemove.Count > 0 ).ToList();
    photoSetsToDeleteCount += questionsWithFileIDsToRemove.Count;

    var photoDeleteIndex = 0;

    if ( job.PhotoFileIDsToRemove.Count > 0 )
    {
      LoadingOverlay.Update( $"Deleting photo set {++photoDeleteIndex} of {photoSetsToDeleteCount}" );

      var deleteJobPhotosResponse = await Api.DeleteQualityOrderWorkflowJobPhotos( job._id, job.PhotoFileIDsToRemove );

      if ( !deleteJobPhotosResponse.ok )
      {
        LoadingOverlay.Hide();
        await DisplayAlert( "Error", deleteJobPhotosResponse.message, "OK" );
        return null;
      }

      // delete statements worked
      // remove from job.photoFile_ids list
      job.photoFile_ids = job.photoFile_ids.Where( id => !job.PhotoFileIDsToRemove.Contains( id ) ).ToList();
      job.PhotoFileIDsToRemove.Clear();
      // Persisting right after each successful delete keeps the local copy in line with the server
      // if a later step fails.
      await PersistWorkflow( qualityOrder, workflow );
    }

    foreach ( var question in questionsWithFileIDsToRemove )
    {
      LoadingOverlay.Update( $"Deleting photo set {++photoDeleteIndex} of {photoSetsToDeleteCount}" );

      var deleteQuestionPhotosResponse = await Api.DeleteQualityOrderWorkflowJobQuestionPhotos( question._id, question.PhotoFileIDsToRemove );

      if ( !deleteQuestionPhotosResponse.ok )
      {
        LoadingOverlay.Hide();
        await DisplayAlert( "Error", deleteQuestionPhotosResponse.message, "OK" );
        return null;
      }

      // delete statements worked
      // remove from question.photoFile_ids list
      question.photoFile_ids = question.photoFile_ids.Where( id => !question.PhotoFileIDsToRemove.Contains( id ) ).ToList();
      question.PhotoFileIDsToRemove.Clear();
      await PersistWorkflow( qualityOrder, workflow );
    }

    // The stack holds the IDs the server allocated for the job; a null stack is an error only when
    // the job has files to upload.
    var allocatedFileIds = submitResponse.GetAllocatedFileIDsStackForEntityID( job._id );

    if ( allocatedFileIds == null && job.FileNamesToUpload.Count > 0 )
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Error", "Failed to upload images", "OK" );
      return null;
    }

    // Job-level photos
    foreach ( var fileName in job.FileNamesToUpload.ToList() )
    {
      // The loop iterates a copy because each uploaded name is removed from FileNamesToUpload
      // inside it. Each file takes the next popped ID, is renamed locally to it and is uploaded
      // under that ID.
      var fileId = allocatedFileIds.Pop();

      await CrossStorage.RenameFile( fileName, fileId );

      var uploadFileDataResponse = await Api.UploadFileData( fileId, fileId );

      // A failed response that was queued for later sending counts as success, so offline
      // submissions still record the file.
      if ( !uploadFileDataResponse.ok && !uploadFileDataResponse.IsQueued )
      {
        LoadingOverlay.Hide();
        await DisplayAlert( "Error", uploadFileDataResponse.message, "OK" );
        return null;
      }

      // upload data statement worked
      job.FileNamesToUpload.Remove( fileName );
      job.photoFile_ids.Add( fileId );

      await PersistWorkflow( qualityOrder, workflow );
    }

    // Question-level photos
    foreach ( var question in questionsWithFileNamesToUpload )
    {
      // Each question has its own stack of allocated IDs, looked up by the question's _id.
      allocatedFileIds = submitResponse.GetAllocatedFileIDsStackForEntityID( question._id );

      if ( allocatedFileIds == null && question.FileNamesToUpload.Count > 0 )
      {
        LoadingOverlay.Hide();
        await DisplayAlert( "Error", "Failed to upload images", "OK" );
        return null;
      }

      foreach ( var fileName in question.FileNamesToUpload.ToList() )
      {
        var fileId = allocatedFileIds.Pop();

        await CrossStorage.RenameFile( fileName, fileId );

        var uploadFileDataResponse = await Api.UploadFileData( fileId, fileId );

        if ( !uploadFileDataResponse.ok && !uploadFileDataResponse.IsQueued )
        {
          LoadingOverlay.Hide();
          await DisplayAlert( "Error", uploadFileDataResponse.message, "OK" );
          return null;
        }

        // upload data statement worked
        question.FileNamesToUpload.Remove( fileName );
        question.photoFile_ids.Add( fileId );

        await PersistWorkflow( qualityOrder, workflow );
      }
    }

    // With a connection, the head of the persisted queue goes to Api so queued uploads start
    // sending.
    if ( Api.IsConnected )
    {
      await LoadRequestQueue();
    }

    var osName              = DeviceInfo.Current.Platform.ToString();
    var qualityOrderId      = workflow.qualityOrder_id;
    var qualityOrderWorkflowId  = workflow._id;
    LogFirebaseEvent( "submitWorkflow", new Dictionary<string, object> { { "qualityOrderId", qualityOrderId }, { "workflowId", qualityOrderWorkflowId }, { "osName", osName } } );

    // By now the stored pending-upload lists are empty, so this removes the stored workflow
    // without deleting uploaded files.
    await ClearPersistedWorkflow();
    return submitResponse;
  }

  /// <summary>
  /// Resumes a stored workflow only if both stored objects exist and its site is among the user's
  /// sites with job kinds. The server must still list the order for that site user, the stored
  /// workflow must hold the current job, and the server's workflow must not be newer. Example:
  /// server lastUpdatedTimestamp 1200 against a stored 1000 refuses, while equal values resume. On
  /// success it sets CurrentSiteUser and shows the stored workflow.
  /// </summary>
  static async Task<bool> TryToShowPersistedQualityWorkflow()
  {
    var persistedQualityOrder = await PersistedQualityOrder;

    if ( persistedQualityOrder == null )
    {
      return false;
    }

    var persistedQualityOrderWorkflow = await PersistedQualityOrderWorkflow;

    if ( persistedQualityOrderWorkflow == null )
    {
      return false;
    }

    var allSiteUsers     = GetSiteUsersWithJobKinds();
    var siteUser         = allSiteUsers.Find( i => i.site_id == persistedQualityOrder.site_id );

    if ( siteUser == null )
    {
      return false;
    }

    var qualityOrdersForSiteUserResponse = await Api.GetQualityOrdersForSiteUser( siteUser._id );

    // Fetch errors are shown and still return false, so the login handler then clears the stored
    // workflow.
    if ( !qualityOrdersForSiteUserResponse.ok ) { await DisplayAlert( "Error", qualityOrdersForSiteUserResponse.message, "OK" ); return false; }

    var qualityOrder           = qualityOrdersForSiteUserResponse.qualityOrders.Find( i => i._id == persistedQualityOrder._id );
    if ( qualityOrder == null )
    {
      return false;
    }

    var hasCurrentJob = persistedQualityOrderWorkflow.qualityOrderWorkflowJobs.Any( i => i._id == qualityOrder.currentQualityOrderWorkflowJob_id );

    if ( !hasCurrentJob )
    {
      return false;
    }

    var qualityOrderWorkflowResponse      = await Api.GetQualityOrderWorkflow( persistedQualityOrder._id );

    if ( !qualityOrderWorkflowResponse.ok ) { await DisplayAlert( "Error", qualityOrderWorkflowResponse.message, "OK" ); return false; }

    var serverQualityOrderWorkflow = qualityOrderWorkflowResponse.qualityOrderWorkflow;

    if ( serverQualityOrderWorkflow.lastUpdatedTimestamp > persistedQualityOrderWorkflow.lastUpdatedTimestamp )
    {
      return false;
    }

    GetAlternatePartsForWorkOrderResponse alternatePartsResponse = null;

    if ( !string.IsNullOrWhiteSpace( qualityOrder.workOrderNumber ) )
    {
      alternatePartsResponse = await Api.GetAlternatePartsForWorkOrder( qualityOrder.site_id, qualityOrder.workOrderNumber );

      // This path shows the order list itself and still returns false; the login handler then
      // clears the stored workflow and routes again.
      if ( !alternatePartsResponse.ok )
      {
        await DisplayAlert( "Error", alternatePartsResponse.message, "OK" );
        await ShowQualityOrderSelectionForm();
        return false;
      }
    }

    CurrentSiteUser = siteUser;

    _qualityOrderWorkflowForm.QualityOrder          = qualityOrder;
    // The workflow comes from local storage, keeping unsent answers, while the order comes fresh
    // from the server.
    _qualityOrderWorkflowForm.QualityOrderWorkflow  = persistedQualityOrderWorkflow;
    _qualityOrderWorkflowForm.AlternateParts        = alternatePartsResponse != null ? alternatePartsResponse.alternateParts : new List<AlternatePart>();

    await ShowForm( _qualityOrderWorkflowForm );

    _qualityOrderWorkflowForm.Draw();

    return true;
  }

  /// <summary>
  /// Re-reads the order from the server. A missing order, one in either pending-approval status, or
  /// a status outside Constants.StartableQualityOrderStatuses sends the user back to the list.
  /// Otherwise the job is started on the server, alternate parts are fetched only when there is a
  /// work order number, and the form is loaded from the start response. Any exception shows its
  /// message and reloads the list.
  /// </summary>
  static async Task ShowQualityOrderWorkflowForm( QualityOrder qualityOrder, bool showLoadingOverlay=true )
  {
    if (showLoadingOverlay) LoadingOverlay.Show("Starting Workflow");

    try
    {
      var serverQualityOrder = await Entities.GetEntity<QualityOrder>( qualityOrder._id, false );
      const string pendingApprovalStatusID               = "e5a7e5b9-0932-482b-8f7b-70732ecc3305";
      const string outstandingFeeApprovalPendingStatusID = "4cf74759-46d1-49d6-a91e-0248d6e00a89";

      if ( serverQualityOrder == null )
      {
        LoadingOverlay.Hide();
        await DisplayAlert( "Error", "The requested Order no longer exists.", "OK" );
        await ShowQualityOrderSelectionForm();
        return;
      }

      if ( serverQualityOrder.status_id == pendingApprovalStatusID || serverQualityOrder.status_id == outstandingFeeApprovalPendingStatusID )
      {
        LoadingOverlay.Hide();
        await DisplayAlert( "Notice", "This Order is currently pending approval.", "OK" );
        await ShowQualityOrderSelectionForm();
        return;
      }

      if ( !Constants.StartableQualityOrderStatuses.Contains( serverQualityOrder.status_id ) )
      {
        LoadingOverlay.Hide();
        await DisplayAlert( "Notice", "The requested Order is no longer startable.", "OK" );
        await ShowQualityOrderSelectionForm();
        return;
      }

      var startResponse = await Api.StartQualityOrderWorkflowJob( CurrentSiteUser._id, serverQualityOrder._id, serverQualityOrder.currentQualityOrderWorkflowJob_id );
      if ( !startResponse.ok & showLoadingOverlay ) LoadingOverlay.Hide();

      if ( !startResponse.ok ) { await DisplayAlert( "Error", startResponse.message, "OK" ); await ShowQualityOrderSelectionForm(); return; }

      GetAlternatePartsForWorkOrderResponse alternatePartsResponse = null;

      if ( !string.IsNullOrWhiteSpace( serverQualityOrder.workOrderNumber ) )
      {
        alternatePartsResponse = await Api.GetAlternatePartsForWorkOrder( serverQualityOrder.site_id, serverQualityOrder.workOrderNumber );
      }

      if (showLoadingOverlay) LoadingOverlay.Hide();

      if ( alternatePartsResponse != null && !alternatePartsResponse.ok ) { await DisplayAlert( "Error", alternatePartsResponse.message, "OK" ); await ShowQualityOrderSelectionForm(); return; }

      var qualityOrderWorkflow = startResponse.qualityOrderWorkflow;

      // The order and workflow come from the start response, not from the earlier fetch.
      _qualityOrderWorkflowForm.QualityOrder          = startResponse.qualityOrder;
      _qualityOrderWorkflowForm.QualityOrderWorkflow  = qualityOrderWorkflow;

      _qualityOrderWorkflowForm.AlternateParts        = alternatePartsResponse != null ? alternatePartsResponse.alternateParts : new List<AlternatePart>();

      await ShowForm( _qualityOrderWorkflowForm );

      _qualityOrderWorkflowForm.Draw();
      _qualityOrderWorkflowForm.ShowNotesIfNeeded();
    }

    catch (Exception e)
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Error", e.Message, "OK" );
      await ShowQualityOrderSelectionForm();
    }

  }

  /// <summary>
  /// Raises the scanner's Scan event with typed text, so it goes through the same handling as a
  /// real scan; cancelling the entry dialog does nothing.
  /// </summary>
  public static async Task SimulateScan()
  {
    var userResult = await DisplayEntryDialog( "Simulate Scan", keyboard: Keyboard.Numeric );

    if ( userResult == null ) return;

    CrossBarcode.Scan?.Invoke( CrossBarcode, new CrossBarcode.ScanEventArgs { Barcode = userResult } );
  }

  /// <summary>
  /// Offers drop locations from the entity cache filled by GetReferences, sorted by name, and
  /// updates the order on the server only when a different location is chosen. The local field is
  /// set after the update returns; an exception shows its message and leaves the order unchanged.
  /// </summary>
  public static async Task UpdateDropLocation()
  {
    try
    {
      LoadingOverlay.Show("Loading drop locations...");

      var qualityDropLocations = Entities.GetEntitiesSync<QualityDropLocation>();

      LoadingOverlay.Hide();

      await Task.Delay( 200 );

      qualityDropLocations.Sort((a, b) => a.name.CompareTo(b.name));

      var result = await DisplayChoiceListDialog(
                        qualityDropLocations
                          .Select( i => new ChoiceListDialogChoice { Data=i, Text=i.name } )
                          .ToList(),
                        new()
                        {
                          AcceptText=null, CancelText="Cancel", IsMultiSelect=false,
                          IsSorted=false, ShowFilter=false, TitleText="Update Drop Location"
                        }
                    );

      var selectedDropLocation = result?.FirstOrDefault( i => i.Selected );
      // Cancelling, selecting nothing or a choice without a drop location in Data all leave
      // without change.
      if ( selectedDropLocation == null || selectedDropLocation.Data is not QualityDropLocation qualityDropLocation )
        return;

      var qualityOrder = _qualityOrderWorkflowForm.QualityOrder;
      var oldValue     = qualityOrder.qualityDropLocation_id;
      var newValue     = qualityDropLocation._id;

      if ( oldValue == newValue ) return;

      LoadingOverlay.Show( "Updating drop location..." );

      await Entities.UpdateEntity<QualityOrder>( qualityOrder._id, new UpdateFieldData( nameof( QualityOrder.qualityDropLocation_id ), oldValue, newValue ) );

      LoadingOverlay.Hide();

      qualityOrder.qualityDropLocation_id = newValue;
      _qualityOrderWorkflowForm.DrawHeader();
    }

    catch (Exception e)
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Error", e.Message, "OK" );
    }
  }

  /// <summary>
  /// Never returns null: a cancelled dialog, no selection or an error all yield a reason whose _id
  /// is Maindefs.NullID, which callers can test instead.
  /// </summary>
  public static async Task<QualityAlternatePartReason> SelectAlternatePartReason()
  {
    try
    {
      LoadingOverlay.Show("Loading Alternate Part Reasons...");

      var alternatePartReasons = Entities.GetEntitiesSync<QualityAlternatePartReason>();

      LoadingOverlay.Hide();

      alternatePartReasons.Sort((a, b) => a.name.CompareTo(b.name));
      var choices = alternatePartReasons.Select(i => new ChoiceListDialogChoice { Data = i, Text = i.name }).ToList();
      var result = await DisplayChoiceListDialog( choices,
                                                  new()
                                                  {
                                                    AcceptText=null, CancelText="Cancel", IsMultiSelect=false, IsSorted=false,
                                                    ShowFilter=false, TitleText="Select Alternate Part Reason"
                                                  })
                      ?? Enumerable.Empty<ChoiceListDialogChoice>();

      var selectedReason = result.FirstOrDefault( i => i.Selected );

      return selectedReason?.Data is QualityAlternatePartReason qualityAlternatePartReason ? qualityAlternatePartReason : new QualityAlternatePartReason { _id = Maindefs.NullID };
    }

    catch (Exception e)
    {
      LoadingOverlay.Hide();
      await DisplayAlert( "Error", e.Message, "OK" );
      return new QualityAlternatePartReason { _id = Maindefs.NullID };
    }
  }

  /// <summary>
  /// A site user with the fixed role_id compared here passes every check; otherwise the permission
  /// must appear in the list stored at sign-in. CurrentSiteUser must be set before calling.
  /// </summary>
  public static bool UserHasPermission(string permissionID)
  {
    if (CurrentSiteUser.role_id == "84a112e7-4fe8-4f5a-aa12-496d23f7c8c4") return true;

    return CurrentUserPermissions.Any(i => i.permission_id == permissionID);
  }

  /// <summary>
  /// Waits until Firebase reports ready, so early events are sent once setup finishes; being async
  /// void, callers never wait for it. Blank event names are dropped.
  /// </summary>
  public static async void LogFirebaseEvent( string eventName, Dictionary<string, object> parameters )
  {
    await MauiProgram.FirebaseReadyTcs.Task;
    if ( string.IsNullOrWhiteSpace( eventName ) ) return;
    CrossFirebaseAnalytics.Current.LogEvent( eventName, parameters );
  }

  /// <summary>
  /// These wrappers forward to the shared dialog instances created in Init, so they work only after
  /// Init has run.
  /// </summary>
  public static async Task DisplayAlert( string title, string message, string positive )
    => await _alertDialog.Show( title, message, positive );

  public static async Task<Dialog.Result> DisplayAlert( string title, string message, string positive, string negative )
    => await _alertDialog.Show( title, message, positive, negative );

  public static void DisplayCancelableLoadingDialog( string message, Action cancelAction )
    => _cancelableLoadingDialog.Show( message, cancelAction );

  public static void HideCancelableLoadingDialog()
    => _cancelableLoadingDialog.Hide();

  public static async Task DisplayColoredAlert( string title, string message, string positive, Color backgroundColor, Color textColor )
    => await _coloredAlertDialog.Show( title, message, positive, null, backgroundColor, textColor );

  public static async Task<Dialog.Result> DisplayColoredAlert( string title, string message, string positive, string negative, Color backgroundColor, Color textColor )
    => await _coloredAlertDialog.Show( title, message, positive, negative, backgroundColor, textColor );

  /// <summary>
  /// Returns the choice list with Selected flags when the dialog closes positively, and null when
  /// it is cancelled.
  /// </summary>
  public static async Task<List<ChoiceListDialogChoice>> DisplayChoiceListDialog( List<ChoiceListDialogChoice> choices, ChoiceListDialogShowOptions options )
  {
    var result = await _choiceListDialog.Show( options.TitleText, options.CancelText, options.AcceptText, choices, options );
    return result.IsPositive ? ( List<ChoiceListDialogChoice> ) result.Value : null;
  }

  /// <summary>
  /// Returns the entered text, or null when cancelled.
  /// </summary>
  public static async Task<string> DisplayEntryDialog( string title, string positive="Accept", string negative="Cancel", string defaultValue="", Keyboard keyboard=null )
  {
    var result = await _entryDialog.Show( title, positive, negative, defaultValue, keyboard );
    return result.IsPositive ? result.Value.ToString() : null;
  }

  /// <summary>
  /// Shows the buttons as a sorted, filterable single-select list and returns the text of the first
  /// item in the returned list, or null on cancel.
  /// </summary>
  public static async Task<string> DisplayActionSheet( string title, string cancel, string destruction, params string[] buttons )
  {
    var buttonsAsList = buttons.Select( button => new ChoiceListDialogChoice { Selected=false, Text=button } ).ToList();
    var selection     = await DisplayChoiceListDialog( buttonsAsList, new ChoiceListDialogShowOptions(title, cancel) { IsMultiSelect=false, IsSorted=true, ShowFilter=true } );
    return selection?.FirstOrDefault()?.Text;
  }

  /// <summary>
  /// Stacks the header bar, an optional scanner action bar, the grid that holds forms and the
  /// footer bar. Every form, modals included, goes into Grid's single star cell.
  /// </summary>
  class ContentGrid : StackLayout
  {
    public HeaderBar             HeaderBar;
    public CrossBarcodeActionBar CrossBarcodeActionBar;
    public FooterBar             FooterBar;
    public Grid                  Grid;

    public ContentGrid()
    {
      ViewUtils.AbsoluteFill( this );
      BackgroundColor = Colors.Transparent;

      HeaderBar             = new HeaderBar { HeightRequest = 55 };
      // Created but not added here; SetForm adds or removes it for each form.
      CrossBarcodeActionBar = new CrossBarcodeActionBar { BackgroundColor = Colors.BlueViolet };
      FooterBar             = new FooterBar();

      Grid = new Grid
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions   = LayoutOptions.FillAndExpand,
        IsClippedToBounds = true,
        BackgroundColor   = Colors.Transparent,
        RowSpacing=0, ColumnSpacing=0,
        ColumnDefinitions = ViewUtils.ColumnDefinitions( GridLength.Star ),
        RowDefinitions    = ViewUtils.RowDefinitions( GridLength.Star )
      };

      Children.Add( HeaderBar );
      Children.Add( Grid );
      Children.Add( FooterBar );
    }

    /// <summary>
    /// Keeps the header's secondary label in step with the shown form's title.
    /// </summary>
    void HandleFormTitleChanged( object sender, Form.TitleChangedEventArgs e )
    {
      HeaderBar.SetSecondaryLabelText( e.Title );
    }

    /// <summary>
    /// Header shown only when the form's HeaderVisible is set; scanner bar hidden on the login form
    /// or when scanning is disabled in preferences; menu visibility and title copied from the form.
    /// The title handler moves from App._previousForm, which ShowForm has already set to the
    /// outgoing form, to the new form.
    /// </summary>
    public void SetForm( Form form )
    {
      var hasHeaderBar = Children.Contains( HeaderBar );

      if ( form.HeaderVisible && !hasHeaderBar )      Children.Add( HeaderBar );
      else if ( !form.HeaderVisible & hasHeaderBar ) Children.Remove( HeaderBar );

      if ( _previousForm != null ) _previousForm.TitleChanged -= HandleFormTitleChanged;
      form.TitleChanged += HandleFormTitleChanged;

      var isLoginForm  = form is LoginForm;
      var hasActionBar = Children.Contains( CrossBarcodeActionBar );

      if ( hasActionBar && ( isLoginForm || Preferences.IsScannerDisabled ) )
        Children.Remove( CrossBarcodeActionBar );
      else if ( !isLoginForm && !hasActionBar && !Preferences.IsScannerDisabled )
        Children.Add( CrossBarcodeActionBar );

      HeaderBar.MenuVisible = form.MenuVisible;
      HeaderBar.SetSecondaryLabelText( form.Title );

      if ( !Children.Contains( form ) ) Grid.Children.Add( form );
    }
  }
}
