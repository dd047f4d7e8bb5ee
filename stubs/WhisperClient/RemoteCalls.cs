// Stand-in for the client of the vendor's licence server: it contacts no server, and every
// request fails at once as refused.
using Remoting;
using Whisper.Licensing;

namespace WhisperClient;

sealed class RemoteCalls
{
	/// <summary>The stand-in has nothing to show, so it keeps no reference to the view.</summary>
	public RemoteCalls(iOnlineView view) { }

	/// <summary>The software portal, on the host that the Link control opens.</summary>
	public string fallbackLink => "http://software-portal.example/";

	static Exception refused() =>
		new InvalidOperationException("The licence server refused the request.");

	static Task fail() => Task.FromException(refused());
	static Task<T> fail<T>() => Task.FromException<T>(refused());

	public Task anonEvaluation() => fail();
	public Task newUser(RegisterInputs inputs) => fail();
	public Task<SigninResponse> signin(LoginInputs inputs) => fail<SigninResponse>();
	public Task forgotPassword(string mail) => fail();
	public Task signout(Guid session) => fail();
	public Task setDisplayName(Guid session, string name) => fail();
	public Task<bool> validateMail(Guid session) => fail<bool>();
	public Task<string> makePurshaseLink(Guid session) => fail<string>();
	public Task<string> makeActivateLink(Guid session) => fail<string>();
	public Task userIssueLicense(Guid session, LicenseType type) => fail();
	public Task<SigninResponse> refreshAccount(Guid session) => fail<SigninResponse>();
}
