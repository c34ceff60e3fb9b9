using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Configuration.Message;
using VALTABEX.Interface.Project.Configuration.Timer;
using VALTABEX.Interface.Project.Configuration.User;
using VALTABEX.Interface.Static;
using VALTABEX.Project.Configuration.Access;
using VALTABEX.Project.Configuration.Message;
using VALTABEX.Project.Configuration.Timer;
using VALTABEX.Project.Configuration.User;
using Xunit;

namespace VALTABEX.Tests {
	public class ConfigurationTests {

		/// <summary>
		/// Client A adds an item, locks it, updates and releases it, locks it again and deletes it;
		/// client B is refused while A holds the lock.
		/// </summary>
		static void Lifecycle<T>(IConfigurationCollection<T> Collection, T Item, Func<T, string, T> Add, Func<string, string, T> Edit,
			Func<T, string, T> Update, Func<string, string, T> Release, Func<string, string, T> Delete) where T : class, IConfigurationBase {
			int changes = 0;
			Collection.OnCollectionChange += (sender, e) => changes++;
			Assert.Same(Item, Add(Item, "A"));
			Assert.NotNull(Edit(Item.ID, "A"));
			Assert.Null(Edit(Item.ID, "B"));
			Assert.Null(Update(Item, "B"));
			Item.Name = "changed";
			Assert.Same(Item, Update(Item, "A"));
			Assert.Null(Release(Item.ID, "B"));
			Assert.NotNull(Release(Item.ID, "A"));
			Assert.NotNull(Edit(Item.ID, "A"));
			Assert.Null(Delete(Item.ID, "B"));
			Assert.Same(Item, Delete(Item.ID, "A"));
			Assert.Empty(Collection.Items);
			Assert.Equal(3, changes);
		}

		[Fact]
		public void CollectionsLockUpdateReleaseAndDelete() {
			var operators = new Operators();
			Lifecycle<IOperator>(operators, new Operator(), operators.AddOperator, operators.EditOperator, operators.UpdateOperator, operators.ReleaseOperator, operators.DeleteOperator);
			var profiles = new AccessProfiles();
			Lifecycle<IAccessProfile>(profiles, new AccessProfile(), profiles.AddProfile, profiles.EditProfile, profiles.UpdateProfile, profiles.ReleaseProfile, profiles.DeleteProfile);
			var timers = new TimerPrograms();
			Lifecycle<ITimerProgram>(timers, new TimerProgram(), timers.AddProgram, timers.EditProgram, timers.UpdateProgram, timers.ReleaseProgram, timers.DeleteProgram);
			var records = new ConfigurationUserRecords();
			Lifecycle<IConfigurationUserRecord>(records, new ConfigurationUserRecord { RecordDescriptor = new[] { "Wartung", "Kessel" } }, records.AddRecord, records.EditRecord, records.UpdateRecord, records.ReleaseRecord, records.DeleteRecord);
			var messages = new MessageProfiles();
			Lifecycle<IMessageProfile>(messages, new MessageProfile(), messages.AddProfile, messages.EditProfile, messages.UpdateProfile, messages.ReleaseProfile, messages.DeleteProfile);
		}

		[Fact]
		public void OperatorsValidateLoginByPassword() {
			var operators = new Operators();
			var admin = new Operator { Login = "Admin", Password = "geheim" };
			operators.AddOperator(admin);
			Assert.Same(admin, operators.ValidateLogin("admin", "geheim", false));
			Assert.Null(operators.ValidateLogin("admin", "geheim", true));
			Assert.Null(operators.ValidateLogin("Admin", "falsch"));
			Assert.Equal(1, admin.FailedPasswordValidations);
		}

		[Fact]
		public void AccessFollowsTheOperatorsMappingsWhileOperatorsAreActive() {
			var operators = new Operators();
			var reader = new Operator { Login = "reader", AccessMappings = new IAccessMapping[] { new AccessMapping { ObjectType = typeof(TimerPrograms), AccessPermission = AccessPermissionType.Read } } };
			operators.AddOperator(reader);
			var timers = new TimerPrograms { AccessManager = operators };
			// Inactive operators leave every access open
			Assert.NotNull(timers.AddProgram(new TimerProgram(), "anyone"));
			operators.Active = true;
			Assert.Single(timers.GetPrograms(reader.ID));
			Assert.Null(timers.AddProgram(new TimerProgram(), reader.ID));
			Assert.Null(timers.GetPrograms("anyone"));
		}

		[Fact]
		public void ConfigurationRootKeepsItsCollectionsThroughSerialization() {
			var root = ObjectFactory.CreateInstance<IBCONProjectConfiguration>();
			var admin = new Operator { Login = "admin", Password = "geheim" };
			root.AccessManager.AddOperator(admin);
			root.TimerPrograms.AddProgram(new TimerProgram { Name = "Nacht" });
			root.MessageProfiles.AddProfile(new MessageProfile { Channels = new IMessageChannel[] { new MessageChannel { ChannelType = MessageChannelType.mctEmail, Address = "hausmeister@example.org" } } });
			var stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, root);
			stream.Position = 0;
			var copy = (IBCONProjectConfiguration)new BinaryFormatter().Deserialize(stream);
			Assert.True(copy.AccessManager.GetOperator(admin.ID).ValidatePassword("geheim"));
			Assert.Equal("Nacht", Assert.Single(copy.TimerPrograms.ItemArray).Name);
			Assert.Equal("hausmeister@example.org", Assert.Single(copy.MessageProfiles.ItemArray).Channels[0].Address);
		}
	}
}
