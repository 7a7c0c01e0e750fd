/*
 * Checks the SSO session stores, the ID caches and the session-ID delegates. Each store test sets
 * the store on the controller and makes new contexts, so every context is its own session. It then
 * reads and writes the configuration name, which is kept as session state. The database tests add
 * a second type of state, cut-offs for expiry, connection and table failures, and the two ways the
 * ID cache clears lapsed IDs.
 */
using System;
using System.Threading;
using System.Web;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Tests;
using Xunit;

namespace ComponentSpace.SAML2.Data.Tests
{
	/// <summary>
	/// The rules of the SSO session stores, the ID caches and the session-ID delegates.
	/// </summary>
	public class StoreTests : ProcessSettingsRestored
	{
		[Fact]
		public void StoresKeepEachSessionApartAndNeedASessionID()
		{
			// The same checks run against all three stores in turn, each set as the controller's
			// store before use.
			foreach (ISSOSessionStore ssoSessionStore in new ISSOSessionStore[] { new InMemorySSOSessionStore(), new HttpSSOSessionStore(), new DatabaseSSOSessionStore() })
			{
				SAMLController.SSOSessionStore = ssoSessionStore;
				SAMLHttpContext first = TestData.NewContext();
				SAMLController.ConfigurationName = "first";
				SAMLHttpContext second = TestData.NewContext();
				// A new context is a new session, so it sees none of the first session's state.
				Assert.Null(SAMLController.ConfigurationName);
				SAMLController.ConfigurationName = "second";

				SAML.HttpContext = first;
				Assert.Equal("first", SAMLController.ConfigurationName);
				// Switching the current context back selects the first session's state, and
				// deleting the SSO session removes it for that session only.
				SAMLController.DeleteSSOSession();
				Assert.Null(SAMLController.ConfigurationName);
				SAML.HttpContext = second;
				Assert.Equal("second", SAMLController.ConfigurationName);

				// With no session ID to key state by, reading the state fails as an environment
				// error.
				SessionIDDelegates.SessionIDDelegate = () => null;
				Assert.Throws<SAMLEnvironmentException>(() => SAMLController.ConfigurationName);
			}
		}

		[Fact]
		public void HttpSessionStateSessionIDIsKeptInTheSession()
		{
			SAMLHttpContext context = TestData.NewContext();
			string sessionID = SessionIDDelegates.GetSessionIDFromHttpSessionState();

			Assert.Equal(context.Session.SessionID, sessionID);
			// The session ID is expected to be stored in the session, under itself as the key.
			Assert.Equal(sessionID, context.Session[sessionID]);
		}

		[Fact]
		public void AnonymousIDIsTheSessionIDWhenAnonymousIdentificationIsOn()
		{
			TestData.NewContext(new AnonymousRequest(null));
			// When anonymous identification gives no ID the delegate throws; with an ID it returns
			// that ID as the session ID.
			Assert.Throws<SAMLEnvironmentException>(() => SessionIDDelegates.GetSessionIDFromAnonymousID());

			TestData.NewContext(new AnonymousRequest("anonymous-1"));
			Assert.Equal("anonymous-1", SessionIDDelegates.GetSessionIDFromAnonymousID());
		}

		[Fact]
		public void DatabaseStoreDeletesOnlyExpiredSessionsAndAllTypesOfADeletedSession()
		{
			DatabaseSSOSessionStore databaseSSOSessionStore = new DatabaseSSOSessionStore();
			SAMLController.SSOSessionStore = databaseSSOSessionStore;
			SAMLHttpContext context = TestData.NewContext();
			SAMLController.ConfigurationName = "kept";
			// A second object of another type is saved for the same session, so the session holds
			// two rows.
			databaseSSOSessionStore.Save(new ApplicationSession());

			// A cut-off a minute back is earlier than both rows were saved, so nothing is deleted.
			databaseSSOSessionStore.DeleteExpired(DateTime.UtcNow.AddMinutes(-1));
			Assert.Equal("kept", SAMLController.ConfigurationName);

			// Deleting by session ID removes both rows, one per saved type, and returns 2.
			Assert.Equal(2, databaseSSOSessionStore.Delete(context.Session.SessionID));
			Assert.Null(databaseSSOSessionStore.Load(typeof(ApplicationSession)));
			Assert.Null(SAMLController.ConfigurationName);
		}

		[Fact]
		public void DatabaseFailuresAreDatabaseErrors()
		{
			TestData.NewContext();

			// An unknown connection name fails in the constructor, while a known connection with a
			// table that does not exist fails on the first load, save or add; all surface as the
			// database exception.
			Assert.Throws<SAMLDatabaseException>(() => new DatabaseSSOSessionStore("Missing"));
			Assert.Throws<SAMLDatabaseException>(() => new DatabaseIDCache("Missing"));
			Assert.Throws<SAMLDatabaseException>(() => new DatabaseSSOSessionStore("SAML", "MissingTable").Load(typeof(ApplicationSession)));
			Assert.Throws<SAMLDatabaseException>(() => new DatabaseSSOSessionStore("SAML", "MissingTable").Save(new ApplicationSession()));
			Assert.Throws<SAMLDatabaseException>(() => new DatabaseIDCache("SAML", "MissingTable").Add(SAML.CreateID(), DateTime.UtcNow.AddMinutes(1)));
		}

		[Fact]
		public void DatabaseIDCacheDeletesExpiredIDsBeforeAddingWhenAsked()
		{
			using (DatabaseIDCache idCache = new DatabaseIDCache { DeleteExpiredPriorToAdd = true })
			{
				string expired = SAML.CreateID();
				string current = SAML.CreateID();

				// An ID whose expiry is already past is still accepted on add.
				Assert.True(idCache.Add(expired, DateTime.UtcNow.AddSeconds(-1)));
				Assert.True(idCache.Add(current, DateTime.UtcNow.AddMinutes(1)));

				// With DeleteExpiredPriorToAdd set, each add first clears lapsed IDs, so the
				// expired one is accepted again while the current one is still refused.
				Assert.True(idCache.Add(expired, DateTime.UtcNow.AddMinutes(1)));
				Assert.False(idCache.Add(current, DateTime.UtcNow.AddMinutes(1)));
			}
		}

		[Fact]
		public void DatabaseIDCacheDeletesExpiredIDsOnItsTimer()
		{
			using (DatabaseIDCache idCache = new DatabaseIDCache())
			{
				string expired = SAML.CreateID();
				Assert.True(idCache.Add(expired, DateTime.UtcNow.AddSeconds(-1)));

				// Zero delay and a 100 ms period give about ten runs within the one-second sleep,
				// so the lapsed ID is gone by the time it is added again.
				idCache.StartDeletingExpired(TimeSpan.Zero, TimeSpan.FromMilliseconds(100));
				Thread.Sleep(1000);
				idCache.StopDeletingExpired();

				Assert.True(idCache.Add(expired, DateTime.UtcNow.AddMinutes(1)));
			}
		}

		/// <summary>
		/// Session state of another type, as an application may keep beside the library's.
		/// </summary>
		[Serializable]
		private class ApplicationSession
		{
		}

		/// <summary>
		/// A request with the anonymous ID that ASP.NET anonymous identification would set.
		/// </summary>
		private class AnonymousRequest : SAMLHttpRequest
		{
			/// <summary>
			/// The anonymous ID this request reports, which may be null.
			/// </summary>
			private readonly string anonymousID;

			public AnonymousRequest(string anonymousID)
			{
				this.anonymousID = anonymousID;
			}

			public override string AnonymousID
			{
				get { return anonymousID; }
			}
		}
	}
}
