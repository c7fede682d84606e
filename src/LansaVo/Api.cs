/*
 * Sends app requests to the server's single request endpoint, either as JSON or as multipart form
 * posts, and drains a queue of deferred requests on a background loop. Public wrapper methods
 * build a typed request, pass it to MakeJsonRequest or MakeFormRequest, and cast the Response they
 * get back; exceptions raised while sending become failed Responses rather than escaping. Requests
 * marked for queueing are handed to the ProcessSaveRequestToDisk hook. The loop started in the
 * static constructor takes the head of RequestQueue, sends it, and removes it only once
 * ProcessQueuedRequestCompleted accepts the response. The loop pauses on five AsyncLock gates:
 * syncing off, no session token, no internet access, simulated disconnection, and direct JSON
 * calls in flight.
 */
using System.Net.Http.Headers;
using System.Net;
using System.Reflection;
using LansaVo.Datatier.Maindefs;
using LansaVo.Datatier.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Microsoft.Maui.Networking;

namespace LansaVo;

public static class Api
{
    /// <summary>
    /// Holds the message of the latest queued request that was kept for retry; it goes back to null
    /// as soon as a queued request is accepted and removed.
    /// </summary>
    public static string FailedQueuedRequestErrorMessage { get; private set; }

    /// <summary>
    /// Marks failures that happen on the device, such as a missing upload file, so they become
    /// responses with IsNetworkError false instead of network errors.
    /// </summary>
    private class LocalException : Exception
    {
        public LocalException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Gates for the queue loop, which awaits a gate's Task while it is Locked. SyncLock is locked
    /// while Syncing is false. SessionTokenObtainedLock is locked by ClearSessionToken and unlocked
    /// by a successful SignIn. ConnectionRegainedTaskLock is locked without internet access,
    /// IsFakeDisconnectedLock during simulated disconnection, and ActiveApiCallsLock while direct
    /// JSON calls run.
    /// </summary>
    private static readonly AsyncLock SyncLock = new AsyncLock();
    private static readonly AsyncLock SessionTokenObtainedLock = new AsyncLock(true);
    private static readonly AsyncLock ConnectionRegainedTaskLock = new AsyncLock();
    private static readonly AsyncLock IsFakeDisconnectedLock = new AsyncLock();
    private static readonly AsyncLock ActiveApiCallsLock = new AsyncLock(500);

    private static int _activeApiCalls = 0;
    /// <summary>
    /// Counts MakeJsonRequest calls that are between their increment and decrement. The setter
    /// keeps ActiveApiCallsLock locked whenever the count is above zero, so the queue loop yields
    /// to direct calls. Changes are made under lock (ActiveApiCallsLock), with the gate object also
    /// serving as the monitor.
    /// </summary>
    private static int ActiveApiCalls
    {
        get => _activeApiCalls;
        set
        {
            _activeApiCalls = value;
            ActiveApiCallsLock.Locked = _activeApiCalls > 0;
        }
    }
        
    /// <summary>
    /// Inverted view of SyncLock: setting Syncing to false locks the gate and pauses the queue
    /// loop, and true releases it.
    /// </summary>
    public static bool Syncing { get => !SyncLock.Locked; set => SyncLock.Locked = !value; }
        
    /// <summary>
    /// Hooks the host app assigns. ProcessQueuedRequestCompleted returns true when a response means
    /// the queued request can be removed. ProcessSaveRequestToDisk persists a request being queued.
    /// ProcessQueueChanged and ProcessLoadNext are called directly after each removal, so they must
    /// be assigned before any queued request is accepted.
    /// </summary>
    public static Func<Response, AsyncPriorityQueue<Request>, Task<bool>> ProcessQueuedRequestCompleted;
    public static Func<Request, AsyncPriorityQueue<Request>, Task> ProcessQueueRequest;
    public static Func<Request, Task> ProcessSaveRequestToDisk;
    public static Func<Task> ProcessQueueChanged;
    public static Func<Task> ProcessLoadNext;
        
    /// <summary>
    /// Static field initializers, including RequestQueue and the locks, run before this body, so
    /// the loop can use them even though some are declared further down.
    /// </summary>
    static Api()
    {
        var connectivity = Connectivity.Current;

        // Starts the connectivity gate in line with current access; HandleConnectivityChanged
        // keeps it updated after that.
        ConnectionRegainedTaskLock.Locked = connectivity.NetworkAccess != NetworkAccess.Internet;

        connectivity.ConnectivityChanged += HandleConnectivityChanged;

        // Consecutive failures of the head request, kept only by this loop; once it is above 5 the
        // pause between attempts grows from 100 ms to 15 s.
        var subsequentFailedRequestCount = 0;
        Task.Factory.StartNew(async () =>
        {
            while (true)
            {
                // Each gate is checked once, in this order. After awaiting one gate the loop moves
                // on to the next check rather than starting over, and IsProcessingQueue reports
                // false while it waits.
                if (SyncLock.Locked)
                {
                    IsProcessingQueue = false;
                    await SyncLock.Task;
                }
                
                if (SessionTokenObtainedLock.Locked)
                {
                    IsProcessingQueue = false;
                    await SessionTokenObtainedLock.Task;
                }

                if (ConnectionRegainedTaskLock.Locked)
                {
                    IsProcessingQueue = false;
                    await ConnectionRegainedTaskLock.Task;
                }
                
                if (IsFakeDisconnectedLock.Locked)
                {
                    IsProcessingQueue = false;
                    await IsFakeDisconnectedLock.Task;
                }

                if (ActiveApiCallsLock.Locked)
                {
                    IsProcessingQueue = false;
                    await ActiveApiCallsLock.Task;
                }
                
                // An empty queue only reports the loop as idle; it does not skip the rest of the
                // pass.
                if (RequestQueue.Count == 0)
                {
                    IsProcessingQueue = false;
                }

                // Example: after six failures in a row the counter is 6, so each retry waits 15000
                // ms. The next accepted request resets it to 0 and the pause drops back to 100 ms.
                await Task.Delay(subsequentFailedRequestCount > 5 ? 15000 : 100);
                // The request is only peeked, not removed, so a failed send leaves it at the head
                // to be resent on the next pass.
                var request = await RequestQueue.Peek();
                // Syncing may have been turned off during the delay, so this restarts the pass and
                // lets the SyncLock gate take effect before anything is sent.
                if (SyncLock.Locked) continue;
                
                IsProcessingQueue = true;

                Response response;
                // FormRequest items go out as multipart posts with their stored files, all others
                // as JSON. Both are called without queueing flags, so a queued request is not
                // saved again here.
                var formRequest = request as FormRequest;
                if (formRequest != null)
                {
                    response = await MakeFormRequest(formRequest);
                }
                else
                {
                    response = await MakeJsonRequest(request);
                }

                var shouldCancelRequest = false;
                // The host callback decides whether the request is accepted; if it throws, the
                // error is logged and the request is kept for another try.
                try
                {
                    if (ProcessQueuedRequestCompleted != null && await ProcessQueuedRequestCompleted(response, RequestQueue))
                    {
                        shouldCancelRequest = true;
                    }
                }
                catch (Exception e)
                {
                    Utils.Log(e.Message);
                    shouldCancelRequest = false;
                }

                // These messages mean the upload file is missing or unusable, so retrying cannot
                // help and the request is dropped whatever the callback said. The second message
                // is the LocalException text thrown by MakeFormRequest.
                if (response.message == "Invalid file" || response.message == "Failed to load file from local storage")
                {
                    shouldCancelRequest = true;
                }
                
                // A kept request records its error for display and counts toward throttling;
                // continue skips removal, so the same head is sent again.
                if (!shouldCancelRequest)
                {
                    FailedQueuedRequestErrorMessage = response.message;
                    if (++subsequentFailedRequestCount > 5)
                    {
                        IsThrottlingRequests = true;
                    }
                    continue;
                }
                else
                {
                    subsequentFailedRequestCount = 0;
                    FailedQueuedRequestErrorMessage = null;
                    IsThrottlingRequests = false;
                }

                // Removal and ProcessQueueChanged run while the single-slot RequestQueueSemaphore
                // is held; ProcessLoadNext runs after it is released.
                RequestQueueSemaphore.WaitOne();
                RequestQueue.Remove(request);
                await ProcessQueueChanged();
                RequestQueueSemaphore.Release();
                await ProcessLoadNext();
            }
        }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

    private static bool _isProcessingQueue = false;
    private static bool _isThrottlingRequests = false;

    /// <summary>
    /// Raises IsProcessingQueueChanged only when the value actually changes, so the loop can assign
    /// it on every pass without repeating notifications to listeners.
    /// </summary>
    private static bool IsProcessingQueue
    {
        get => _isProcessingQueue;
        set
        {
            if (_isProcessingQueue == value) return;
            _isProcessingQueue = value;
            IsProcessingQueueChanged?.Invoke(value);
        }
    }

    /// <summary>
    /// Same change-only notification, through IsThrottlingRequestsChanged.
    /// </summary>
    private static bool IsThrottlingRequests
    {
        get => _isThrottlingRequests;
        set
        {
            if (_isThrottlingRequests == value) return;
            _isThrottlingRequests = value;
            IsThrottlingRequestsChanged?.Invoke(value);
        }
    }

    /// <summary>
    /// Only full internet access opens the gate; any other NetworkAccess value, such as Local or
    /// ConstrainedInternet, keeps the queue paused.
    /// </summary>
    private static void HandleConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        ConnectionRegainedTaskLock.Locked = e.NetworkAccess != NetworkAccess.Internet;
    }

    /// <summary>
    /// Builds a failed response of the request's own ResponseType, so callers' casts still work,
    /// and flags it as a network error. Used for general exceptions and for simulated
    /// disconnection.
    /// </summary>
    private static Response HandleMakeRequestException(Exception e, Request request)
    {
        var response = (Response)Activator.CreateInstance(request.ResponseType);
        response.Request = request;
        response.ok = false;
        response.message = e.Message;
        response.IsNetworkError = true;
        return response;
    }
    
    /// <summary>
    /// Same response shape, but IsNetworkError is false because the failure came from local
    /// storage.
    /// </summary>
    private static Response HandleMakeRequestLocalException(Exception e, Request request)
    {
        var response = (Response)Activator.CreateInstance(request.ResponseType);
        response.Request = request;
        response.ok = false;
        response.message = e.Message;
        response.IsNetworkError = false;
        return response;
    }
    
    /// <summary>
    /// Used for WebException; it fills the same fields as HandleMakeRequestException.
    /// </summary>
    private static async Task<Response> HandleMakeRequestWebException(Exception e, Request request, bool queueIfNoNetwork)
    {
        var response = (Response)Activator.CreateInstance(request.ResponseType);
        response.Request = request;
        response.ok = false;
        response.message = e.Message;
        response.IsNetworkError = true;
        return response;
    }

    /// <summary>
    /// Checks run in order: an offline check that may queue the request, then alwaysQueue, which
    /// saves the request without sending it, and only then the actual post. timeout is in
    /// milliseconds, so the default 100000 is 100 seconds. This path does not count toward
    /// ActiveApiCalls, so it never pauses the queue loop.
    /// </summary>
    private static async Task<Response> MakeFormRequest(FormRequest request, bool queueIfNoNetwork = false, bool alwaysQueue = false, double timeout = 100000)
    {
        var queueIfNoNetworkResponse = await QueueIfNotConnected(request, queueIfNoNetwork);
        if (queueIfNoNetworkResponse != null)
        {
            return queueIfNoNetworkResponse;
        }

        if (alwaysQueue)
        {
            return await QueueIfAlwaysQueue(request);
        }

        if (IsFakeDisconnected)
        {
            return HandleMakeRequestException(new Exception("Fake Disconnected Enabled"), request);
        }

        try
        {
            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);
            // The current token is written into the request just before sending, so a queued
            // request carries whatever token is held when it finally goes out.
            request.sessionToken = _sessionToken;

            // convert it into a generic json object with JObject
            var requestJsonBody = JObject.FromObject(request);

            // ... and open HttpContent with it
            var requestContent = new MultipartFormDataContent("HttpClientBoundary" + Utils.RandomString(16));
            // Each serialized member becomes a string form part named after it, except members
            // that Utils.HasAttribute reports as carrying JsonRequestIgnoreAttribute. Nested
            // objects are sent as their JSON text.
            foreach (KeyValuePair<string, JToken> property in requestJsonBody)
            {
                if (Utils.HasAttribute(request, property.Key, typeof(JsonRequestIgnoreAttribute))) continue;
                requestContent.Add(new StringContent(property.Value.ToString()), property.Key);
            }
            
            // File parts come from each runtime field that holds a FormRequestFile, loaded from
            // local storage by FileName. A missing file throws LocalException, whose message the
            // queue loop treats as permanent.
            foreach (var field in request.GetType().GetRuntimeFields())
            {
                var val = field.GetValue(request);
                if (val is not FormRequestFile formRequestFile) continue;
                var fileBytes = await App.CrossStorage.LoadFile(formRequestFile.FileName);
                if (fileBytes == null)
                {
                    throw new LocalException("Failed to load file from local storage");
                }
                // The part name is FieldName when it is set, otherwise the field's own name;
                // FileName is sent as the file name.
                requestContent.Add(new StreamContent(new MemoryStream(fileBytes)), formRequestFile.FieldName ?? field.Name, formRequestFile.FileName);
            }

            // send it
            var responseMessage = await httpClient.PostAsync(RequestEndpoint, requestContent);
            var response = await ProcessResponseMessage(request, responseMessage);

            // On failure the stored files are kept, so a later retry can load them again.
            if (!response.ok)
            {
                return response;
            }

            // The local copies are deleted only after the server has accepted the upload.
            foreach (var field in request.GetType().GetRuntimeFields())
            {
                if (field.GetValue(request) is not FormRequestFile formRequestFile) continue;
                await App.CrossStorage.DeleteFile(formRequestFile.FileName);
            }

            return response;
        }
        catch (WebException e)
        {
            return await HandleMakeRequestWebException(e, request, queueIfNoNetwork);
        }
        catch (LocalException e)
        {
            return HandleMakeRequestLocalException(e, request);
        }
        catch (Exception e)
        {
            return HandleMakeRequestException(e, request);
        }
    }

    /// <summary>
    /// Uses the same offline and queueing checks as MakeFormRequest, then posts the request
    /// serialized with RequestConverter as application/json.
    /// </summary>
    private static async Task<Response> MakeJsonRequest(Request request, bool queueIfNoNetwork = false, bool alwaysQueue = false, double timeout = 100000)
    {
        var queueIfNoNetworkResponse = await QueueIfNotConnected(request, queueIfNoNetwork);
        if (queueIfNoNetworkResponse != null)
        {
            return queueIfNoNetworkResponse;
        }

        if (alwaysQueue)
        {
            return await QueueIfAlwaysQueue(request);
        }

        if (IsFakeDisconnected)
        {
            return HandleMakeRequestException(new Exception("Fake Disconnected Enabled"), request);
        }

        try
        {
            // The increment sits inside try, so the finally decrement always balances it; the
            // early returns above are not counted.
            lock (ActiveApiCallsLock) ActiveApiCalls++;
            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);
            request.sessionToken = _sessionToken;
            var content = new StringContent(JsonConvert.SerializeObject(request, Formatting.None, new RequestConverter()));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var responseMessage = await httpClient.PostAsync(RequestEndpoint, content);
            return await ProcessResponseMessage(request, responseMessage);
        }
        catch (WebException e)
        {
            return await HandleMakeRequestWebException(e, request, queueIfNoNetwork);
        }
        catch (LocalException e)
        {
            return HandleMakeRequestLocalException(e, request);
        }
        catch (Exception e)
        {
            return HandleMakeRequestException(e, request);
        }
        finally
        {
            lock (ActiveApiCallsLock) ActiveApiCalls--;
        }
    }

    /// <summary>
    /// Saves the request through ProcessSaveRequestToDisk without sending it and reports ok with
    /// IsQueued set, so the caller treats it as accepted. QueuedTimestamp comes from
    /// Utils.NowMilliseconds.
    /// </summary>
    private static async Task<Response> QueueIfAlwaysQueue(Request request)
    {
        var response = (Response)Activator.CreateInstance(request.ResponseType);
        response.Request = request;
        response.ok = true;
        request.QueuedTimestamp = Utils.NowMilliseconds();
        request.IsQueued = true;
        response.IsQueued = true;
        await ProcessSaveRequestToDisk(request);
        return response;
    }

    /// <summary>
    /// Returns null when the device is online and disconnection is not simulated, which tells the
    /// caller to carry on. Otherwise it returns a failed network-error response; with
    /// queueIfNoNetwork it also marks the request queued and saves it, although ok stays false.
    /// </summary>
    private static async Task<Response> QueueIfNotConnected(Request request, bool queueIfNoNetwork)
    {
        if (IsConnected && !IsFakeDisconnected) return null;

        var response = (Response)Activator.CreateInstance(request.ResponseType);
        response.Request = request;
        response.ok = false;
        response.message = "Unable to connect to remote host, please check your internet connection.";
        response.IsNetworkError = true;
        if (!queueIfNoNetwork) return response;

        request.QueuedTimestamp = Utils.NowMilliseconds();
        request.IsQueued = true;
        response.IsQueued = true;
        await ProcessSaveRequestToDisk(request);
        return response;
    }

    /// <summary>
    /// Reads the whole body as text first, so it can serve either as JSON or as an error message.
    /// </summary>
    private static async Task<Response> ProcessResponseMessage(Request request, HttpResponseMessage responseMessage)
    {
        string responseContent;
        using (var responseStream = await responseMessage.Content.ReadAsStreamAsync())
        using (var reader = new StreamReader(responseStream))
        {
            responseContent = await reader.ReadToEndAsync();
        }

        // Any reply from the server, success or not, clears the request's queued flag.
        request.IsQueued = false;
        
        // On HTTP 200 the body is deserialized into the request's ResponseType, so ok and message
        // come from the server's JSON. Deserialization runs on a pool task.
        if (responseMessage.StatusCode == HttpStatusCode.OK)
        {
            // run on background thread
            var response = (Response)await Task.Factory.StartNew(() =>
                JsonConvert.DeserializeObject(responseContent, request.ResponseType));
            response.Request = request;

            return response;
        }
        else
        {
            // Any other status becomes a failed response whose message is the raw body;
            // IsNetworkError is left at its default.
            var response = (Response)Activator.CreateInstance(request.ResponseType);
            response.Request = request;
            response.ok = false;
            response.message = responseContent;

            return response;
        }
    }

    /// <summary>
    /// Raised with the new value by the IsThrottlingRequests and IsProcessingQueue setters, and
    /// only when the value changes.
    /// </summary>
    public static Action<bool> IsThrottlingRequestsChanged;
    public static Action<bool> IsProcessingQueueChanged;
    
    /// <summary>
    /// Shared queue of deferred requests; the loop only works on the item returned by Peek.
    /// </summary>
    public static readonly AsyncPriorityQueue<Request> RequestQueue = new AsyncPriorityQueue<Request>(false);
    /// <summary>
    /// Single-slot semaphore around queue edits; the loop holds it across Remove and
    /// ProcessQueueChanged.
    /// </summary>
    public static Semaphore RequestQueueSemaphore = new Semaphore(1, 1);

    public static string ProductionServerAddress = "https://quality-server.example";
    /// <summary>
    /// DefaultServerAddress and ServerAddress take the production value once, at type
    /// initialization. Assigning ProductionServerAddress later does not change them, but
    /// IsPointedAtProduction then compares against the new value.
    /// </summary>
    public static string DefaultServerAddress = ProductionServerAddress;
    public static string ServerAddress { get; set; } = DefaultServerAddress;
    
    /// <summary>
    /// Every request, JSON or form, posts to this one path under ServerAddress.
    /// </summary>
    public static string RequestEndpoint => $"{ServerAddress}/request";

    private static string _sessionToken = "";

    /// <summary>
    /// Drops the token and locks SessionTokenObtainedLock, so the queue loop pauses until a
    /// successful SignIn unlocks it.
    /// </summary>
    public static void ClearSessionToken()
    {
        _sessionToken = null;
        SessionTokenObtainedLock.Locked = true;
    }

    /// <summary>
    /// Uses the Plugin.Connectivity check, which is separate from the MAUI Connectivity status that
    /// drives ConnectionRegainedTaskLock.
    /// </summary>
    public static bool IsConnected => CrossConnectivity.Current.IsConnected;

    public static bool IsPointedAtProduction => ServerAddress == ProductionServerAddress;

    private static bool _isFakeDisconnected = false;
    /// <summary>
    /// Simulated disconnection: it makes QueueIfNotConnected treat the device as offline and locks
    /// IsFakeDisconnectedLock, which pauses the queue loop.
    /// </summary>
    public static bool IsFakeDisconnected
    {
        get => _isFakeDisconnected;
        set
        {
            _isFakeDisconnected = value;
            IsFakeDisconnectedLock.Locked = value;
        }
    }


    /// <summary>
    /// Each wrapper casts the Response to its specific type, which relies on the request's
    /// ResponseType being that type; a mismatch throws InvalidCastException at the cast.
    /// </summary>
    public static async Task<GetSystemSettingsResponse> GetSystemSettings()
    {
        return (GetSystemSettingsResponse)await MakeJsonRequest(new GetSystemSettingsRequest());
    }
    
    /// <summary>
    /// On success the returned token is stored for all later requests and the session gate is
    /// opened, so the queue loop can resume; a failed sign-in changes neither.
    /// </summary>
    public static async Task<SignInResponse> SignIn(string email, string password)
    {
        var signInResponse = (SignInResponse) await MakeJsonRequest(new SignInRequest()
        {
            email = email, password = password
        });

        if (signInResponse.ok)
        {
            _sessionToken = signInResponse.sessionToken;
            SessionTokenObtainedLock.Locked = false;
        }

        return signInResponse;
    }
    
    /// <summary>
    /// Passes both queueIfNoNetwork and alwaysQueue, so the upload is never sent from here.
    /// Offline, QueueIfNotConnected saves it with ok false; online, QueueIfAlwaysQueue saves it
    /// with ok true. The queue loop later sends it as a FormRequest.
    /// </summary>
    public static async Task<UploadFileDataResponse> UploadFileData(string fileId, string fileName)
    {
        return (UploadFileDataResponse)await MakeFormRequest(new UploadFileDataRequest()
        {
            file_id = fileId,
            fileData = new FormRequestFile()
            {
                FileName = fileName,
                FilePath = fileName
            },
        }, true, true);
    }
    
    /// <summary>
    /// Sent straight away as JSON; offline it returns a failed network-error response and nothing
    /// is saved.
    /// </summary>
    public static async Task<CancelQualityOrderWorkflowJobResponse> CancelQualityOrderWorkflowJob(string qualityOrderID)
    {
        return (CancelQualityOrderWorkflowJobResponse)await MakeJsonRequest(new CancelQualityOrderWorkflowJobRequest()
        {
            qualityOrder_id = qualityOrderID
        });
    }
    
    public static async Task<StartQualityOrderWorkflowJobResponse> StartQualityOrderWorkflowJob(string siteUserID, string qualityOrderID, string qualityOrderWorkflowJobID)
    {
        return (StartQualityOrderWorkflowJobResponse)await MakeJsonRequest(new StartQualityOrderWorkflowJobRequest()
        {
            siteUser_id = siteUserID,
            qualityOrder_id = qualityOrderID,
            qualityOrderWorkflowJob_id = qualityOrderWorkflowJobID
        });
    }

    /// <summary>
    /// Sends the whole job state, approvals, penalties and photo file counts in one JSON request,
    /// without queueing.
    /// </summary>
    public static async Task<SubmitQualityOrderWorkflowJobResponse> SubmitQualityOrderWorkflowJob(string siteUserID,
        long timeStamp, string qualityOrderID, QualityOrderWorkflowJob qualityOrderWorkflowJob,
        List<QualityOrderApproval> qualityOrderApprovals, List<QualityOrderWorkflowJobPenalty> qualityOrderWorkflowJobPenalties, long qualityOrderWorkflowLastUpdatedTimestamp, Dictionary<string, long> fileCountsToAllocateForPhotosMap)
    {
        return (SubmitQualityOrderWorkflowJobResponse)await MakeJsonRequest(
            new SubmitQualityOrderWorkflowJobRequest()
            {
                siteUser_id = siteUserID, timestamp = timeStamp, qualityOrder_id = qualityOrderID,
                qualityOrderApprovals = qualityOrderApprovals, qualityOrderWorkflowJob =  qualityOrderWorkflowJob, qualityOrderWorkflowJobPenalties = qualityOrderWorkflowJobPenalties, qualityOrderWorkflowLastUpdatedTimestamp = qualityOrderWorkflowLastUpdatedTimestamp, fileCountsToAllocateForPhotosMap = fileCountsToAllocateForPhotosMap
            });
    }

    /// <summary>
    /// Builds a fresh TRequest and sets site_ids before sending it as JSON.
    /// </summary>
    public static async Task<TResponse> GetEntities<TRequest, TResponse>(List<string> siteIds)
        where TRequest : GetEntitiesRequest, new()
        where TResponse : GetEntitiesResponse, new()
    {
        var request = new TRequest();
        request.site_ids = siteIds;
        return (TResponse)await MakeJsonRequest(request);
    }
    
    /// <summary>
    /// Sends a request the caller has already filled in, unchanged.
    /// </summary>
    public static async Task<TResponse> GetReferences<TRequest, TResponse>(TRequest request)
        where TRequest : Request, new()
        where TResponse : Response, new()
    {
        return (TResponse)await MakeJsonRequest(request);
    }
    /// <summary>
    /// The id is set through the request type's SetID before sending.
    /// </summary>
    public static async Task<TResponse> GetEntity<TRequest, TResponse>(string id)
        where TRequest : GetEntityRequest, new()
        where TResponse : GetEntityResponse, new()
    {
        var request = new TRequest();
        request.SetID(id);
        return (TResponse)await MakeJsonRequest(request);
    }
    
    /// <summary>
    /// Sets the id through SetID and attaches the list of field updates, then sends the request as
    /// JSON.
    /// </summary>
    public static async Task<TResponse> UpdateEntity<TRequest, TResponse>(string id, List<UpdateFieldData> fields)
        where TRequest : UpdateEntityRequest, new()
        where TResponse : UpdateEntityResponse, new()
    {
        var request = new TRequest();
        request.SetID(id);
        request.fields = fields;
        return (TResponse)await MakeJsonRequest(request);
    }
    
    public static async Task<GetQualityOrdersForSiteUserResponse> GetQualityOrdersForSiteUser(string siteUserID)
    {
        return (GetQualityOrdersForSiteUserResponse)await MakeJsonRequest(new GetQualityOrdersForSiteUserRequest()
        {
            siteUser_id = siteUserID
        });
    }

    public static async Task<GetQualityOrderWorkflowResponse> GetQualityOrderWorkflow(string qualityOrderID)
    {
        return (GetQualityOrderWorkflowResponse)await MakeJsonRequest(new GetQualityOrderWorkflowRequest()
        {
            qualityOrder_id = qualityOrderID
        });    }
    
    /// <summary>
    /// Sent straight away without queueing flags: offline it returns a failed response and saves
    /// nothing, unlike UploadFileData.
    /// </summary>
    public static async Task<UploadQualityOrderWorkflowJobPhotoResponse> UploadQualityOrderWorkflowJobPhoto(string qualityOrderWorkflowJobId, string fileName)
    {
        return (UploadQualityOrderWorkflowJobPhotoResponse) await MakeFormRequest(new UploadQualityOrderWorkflowJobPhotoRequest()
        {
            qualityOrderWorkflowJob_id = qualityOrderWorkflowJobId,
            qualityOrderWorkflowJobPhotoData = new FormRequestFile()
            {
                FileName = fileName,
                FilePath = fileName
            },
        });
    }
    
    /// <summary>
    /// Same immediate, unqueued upload path as UploadQualityOrderWorkflowJobPhoto, here for a
    /// question's photo.
    /// </summary>
    public static async Task<UploadQualityOrderWorkflowJobQuestionPhotoResponse> UploadQualityOrderWorkflowJobQuestionPhoto(string qualityOrderWorkflowJobQuestionId, string fileName)
    {
        return (UploadQualityOrderWorkflowJobQuestionPhotoResponse) await MakeFormRequest(new UploadQualityOrderWorkflowJobQuestionPhotoRequest()
        {
            qualityOrderWorkflowJobQuestion_id = qualityOrderWorkflowJobQuestionId,
            qualityOrderWorkflowJobQuestionPhotoData = new FormRequestFile()
            {
                FileName = fileName,
                FilePath = fileName
            },
        });
    }
    
        
    /// <summary>
    /// Sends the photo file ids to delete for one job in a single JSON request.
    /// </summary>
    public static async Task<DeleteQualityOrderWorkflowJobPhotosResponse> DeleteQualityOrderWorkflowJobPhotos(string qualityOrderWorkflowJobID, List<string> photoFileIDs)
    {
        return (DeleteQualityOrderWorkflowJobPhotosResponse)await MakeJsonRequest(new DeleteQualityOrderWorkflowJobPhotosRequest()
        {
            qualityOrderWorkflowJob_id = qualityOrderWorkflowJobID, photoFile_ids = photoFileIDs
        });
    }

    public static async Task<GetAlternatePartsForWorkOrderResponse> GetAlternatePartsForWorkOrder(string siteId, string workOrderNumber)
    {
        return (GetAlternatePartsForWorkOrderResponse)await MakeJsonRequest(new GetAlternatePartsForWorkOrderRequest()
        {
            workOrderNumber = workOrderNumber, site_id = siteId
        });
    }

    /// <summary>
    /// Sends the chosen alternate part, the reason id and the free-text reason together in one
    /// request.
    /// </summary>
    public static async Task<UseAlternatePartForQualityOrderResponse> UseAlternatePartForQualityOrder(string qualityOrderID, string alternatePartID, string reason, string alternatePartReasonID, string siteUserID)
    {
        return (UseAlternatePartForQualityOrderResponse)await MakeJsonRequest(new UseAlternatePartForQualityOrderRequest()
        {
            qualityOrder_id = qualityOrderID, alternatePart_id = alternatePartID, qualityAlternatePartReason_id = alternatePartReasonID, reason = reason, siteUser_id = siteUserID
        });
    }

    /// <summary>
    /// Counterpart of DeleteQualityOrderWorkflowJobPhotos for a question's photos.
    /// </summary>
    public static async Task<DeleteQualityOrderWorkflowJobQuestionPhotosResponse>
        DeleteQualityOrderWorkflowJobQuestionPhotos(string qualityOrderWorkflowJobQuestionID, List<string> photoFileIDs)
    {
        return (DeleteQualityOrderWorkflowJobQuestionPhotosResponse)await MakeJsonRequest(new DeleteQualityOrderWorkflowJobQuestionPhotosRequest()
        {
            qualityOrderWorkflowJobQuestion_id = qualityOrderWorkflowJobQuestionID, photoFile_ids = photoFileIDs
        });
    }
}
