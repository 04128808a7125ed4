/*
 * Splits the available guns into groups that share a cooldown time, and a separate sequential
 * sequencer staggers each group's shots. Groups are built on the first marking call or by
 * Reinitialize, and firing notices are passed on to every group.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.DamageRelated;

namespace LORVEVEX.ShipSystems.Weapons
{
	/// <summary>
	/// A sequencer that fires guns in clusters - each cluster containing all guns capable of firing with a specific cooldown.
	/// </summary>
	class BurstGunSequencer : IGunSequencer
	{
		private readonly List<FiringGroup> firingGroups = new List<FiringGroup>();

		public string Label
		{
			get { return "Burst"; }
		}

		public void MarkGunsToFireNow( Guns guns, List<GunData> gunsAvailable )
		{
			// All marks are cleared first, so only the group sequencers decide which guns fire
			// this time.
			gunsAvailable.ForEach( g => g.MarkedToFireNow = false );

			// While there are no groups, including after an empty gun list, grouping is retried on
			// every call.
			if ( !firingGroups.Any() )
			{
				Reinitialize( gunsAvailable );
			}

			firingGroups.ForEach( g => g.MarkGunsToFireNow( guns ) );
		}

		public void OnGunsFired( List<GunData> gunsAvailable, List<GunData> gunsThatWereFired )
		{
			firingGroups.ForEach( g => g.GunsWereFired( gunsThatWereFired ) );
		}

		public void Reinitialize( List<GunData> gunsAvailable )
		{
			firingGroups.Clear();
			foreach ( var groupedGuns in gunsAvailable.GroupBy( g => g.Component.CooldownTime ) )
			{
				// Spreads a group's shots across its cooldown: three guns with cooldown 6 give an
				// interval of 2.
				var s = new SequentialGunSequencer { IntervalOverride = groupedGuns.Key / groupedGuns.Count() };
				firingGroups.Add( new FiringGroup( groupedGuns.ToList(), s ) );
			}
		}

		private class FiringGroup
		{
			private readonly List<GunData> groupedGuns;
			private readonly SequentialGunSequencer sequencer;

			public FiringGroup( List<GunData> groupedGuns, SequentialGunSequencer sequencer )
			{
				this.groupedGuns = groupedGuns;
				this.sequencer = sequencer;
			}

			public void MarkGunsToFireNow( Guns guns )
			{
				sequencer.MarkGunsToFireNow( guns, groupedGuns );
			}

			public void GunsWereFired( List<GunData> gunsThatWereFired )
			{
				sequencer.OnGunsFired( groupedGuns, gunsThatWereFired );
			}
		}
	}
}
