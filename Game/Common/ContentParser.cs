/*
 * Builds in-memory game content from one tab-separated text with named sections: influences,
 * powers, unit stats, per-level unit modifiers, bonuses, tiers and global values. The constructor
 * runs one parser per section in a fixed order, because powers look up influences by id and units
 * and bonuses look up powers by id. References that may point forward (a power's unit list and its
 * chained power) are first stored as pending links and resolved only after every section is done.
 * Results sit in public dictionaries and lists. ApplyLevelModifiers is called afterwards, per
 * unit, to apply level rows and substitute "{L}" placeholders in that unit's powers.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using InGame.Utils;
using ServiceMessages;

namespace Common
{
	using Messages;

	public class ContentParser
	{
		/// <summary>
		/// Column indices of a row in the "Units" section, so the order of the members must match
		/// the column order; ParseUnit reads cells by casting these to int.
		/// </summary>
		private enum UnitAttribute
		{
			HeroCode_UNUSED,
			Name,
			Range,
			Hysteresis,
			DPS,
			MagicDPS,
			MagicResistance,
			Speed,
			AttackSpeed,
			Charge,
			Recover,
			Size,
			Hp,
			HpRegen,
			ManaSkill,
			ManaReloadRate,
			Shield,
			ShieldRegen,
			ShieldRegenTime,
			Multiplicity,
			Damage_UNUSED,
			Area,
			Continuous,
			Projectile,
			Category,
			Element,
			HitParams,
			TierCooldowns,
			Powerup,
			Automatic,
			LifeTime,
			SpawnModifier
		}

		/// <summary>
		/// Column indices of a row in the "Tiers" section.
		/// </summary>
		private enum TierColumn
		{
			tier,
			time,
			spawn_minion_cooldown,
			mana_reload_multiplier,
			spawn_modifier
		}

		/// <summary>
		/// Values are cast straight to GameObjectType in ParseBonus, so "Pickup" in a bonus row
		/// becomes GameObjectType value 16.
		/// </summary>
		private enum BonusTypes
		{
			Pickup = 16,
			Control = 32,
			Break = 64
		}

		/// <summary>
		/// Column indices of a row in the "Bonuses" section; column 0 is also read directly as the
		/// bonus name.
		/// </summary>
		private enum BonusColumns
		{
			id,
			effect,
			type,
			hp,
			range,
			multiplicity,
			size,
			anticipation
		}

		/// <summary>
		/// Column indices of a row in the "Influences" section.
		/// </summary>
		private enum InfluenceRow
		{
			Id,
			Type,
			Params,
			Side,
			Units,
			SortFormula,
			Block
		}

		/// <summary>
		/// Column indices of a row in the "Powers" section. Level1 to Level10 and VisualStat1 to
		/// VisualStat3 must stay consecutive, because ParsePower walks them with integer loops
		/// between the first and last member.
		/// </summary>
		private enum PowerAttr
		{
			Id,
			Influence,
			Action,
			ProjectileInfluence,
			Trigger,
			Cost,
			Charge,
			Recover,
			NoReturn,
			Cooldown,
			Parameters,
			UnitParameter,
			ChainedPower,
			Tags,
			Level1,
			Level2,
			Level3,
			Level4,
			Level5,
			Level6,
			Level7,
			Level8,
			Level9,
			Level10,
			VisualStat1,
			VisualStat2,
			VisualStat3
		}

		[System.Diagnostics.DebuggerDisplay( "{power.id} - {chainedPower} / {unitParameter}" )]
		private struct PowerParamLink
		{
			internal PowerParamLink(UnitPower p, string unit, string chain)
			{
				power = p;
				unitParameter = unit;
				chainedPower = chain;
			}

			internal PowerParamLink Copy()
			{
				return new PowerParamLink( power, unitParameter, chainedPower );
			}

			public UnitPower power;

			public string unitParameter;

			public string chainedPower;
		}

		public Dictionary<string, UnitPower> powers = new Dictionary<string, UnitPower>();
		/// <summary>
		/// Pending links; filled by ParsePower, extended by ParseUnit and ParseBonus for their
		/// copied powers, then resolved and cleared by LinkPowerParameters.
		/// </summary>
		private List<PowerParamLink> powerParamLinks = new List<PowerParamLink>();

		/// <summary>
		/// Holds both regular units and bonuses, keyed by name; a bonus with the same name as a
		/// unit fails on Add and is logged.
		/// </summary>
		public Dictionary<string, UnitDescription> units = new Dictionary<string, UnitDescription>();
		public List<Tier> tiers = new List<Tier>();
		/// <summary>
		/// Rows from "UnitsLevels", matched by name and level in ApplyLevelModifiers.
		/// </summary>
		private List<UnitLevel> levels = new List<UnitLevel>();

		/// <summary>
		/// Globals whose value parses as a number land here; all others go to globalStrings.
		/// </summary>
		public Dictionary<string, float> globals = new Dictionary<string, float>();
		public Dictionary<string, string> globalStrings = new Dictionary<string, string>();

		public Dictionary<string, Influence> influences = new Dictionary<string, Influence>();

		public ContentParser( string tsv )
		{
			// Each parser catches its own failure and logs the section method name, so one broken
			// section leaves the others parsed; LinkPowerParameters runs last so that every unit
			// name and power id it resolves has already been added.
			var parsed = TSV.Parse( tsv );
			foreach ( var action in new Action<Dictionary<string, object>>[] {
				ParseInfluences,
				ParsePowers,
				ParseUnits,
				ParseUnitLevels,
				ParseBonuses,
				ParseTiers,
				ParseGlobals } )
			{
				try
				{
					action( parsed );
				}
				catch ( Exception )
				{
					Logger.LogError( "Error parsing content " + action.Method.Name );
				}
			}
			LinkPowerParameters();
		}


		public static ContentParser Create()
		{
			var str = GetLocalContentString();
			return new ContentParser( str );
		}

		public static string GetLocalContentString()
		{
			// The literal ends in ".gz", so the suffix is stripped and "/Content/content.tsv" is
			// what is searched for.
			string path = "/Content/content.tsv.gz";
			if ( path.EndsWith( ".gz" ) )
				path = path.Substring( 0, path.Length - 3 );
			// Climbs from the application base directory with "../" until the file is found or 16
			// levels have been tried; after that the last candidate path is read anyway.
			int depth = 0;
			string basePath = AppDomain.CurrentDomain.BaseDirectory;
			while ( !System.IO.File.Exists( basePath + path ) )
			{
				basePath += "../";
				depth++;
				if ( depth >= 16 )
					break;
			}
			return System.IO.File.ReadAllText( basePath + path );
		}

		private void ParseUnits( Dictionary<string, object> dict )
		{
			// Rows whose Name cell is empty are skipped; a row that throws is logged and is not
			// added, because ParseUnit adds to units only as its last step.
			var val = (List<object>)dict["Units"];
			foreach ( List<object> row in val )
			{
				if ( string.IsNullOrEmpty( row[(int)UnitAttribute.Name].ToString() ) )
				{
					continue;
				}
				try
				{
					ParseUnit( row );
				}
				catch ( Exception e )
				{
					Logger.LogError( "Unit: " + row[(int)UnitAttribute.Name].ToString() + ": " + e.Message + "\n" + e.StackTrace );
				}
			}
		}

		public static float ParseFactor( string value)
		{
			// A trailing percent sign divides by 100: "25%" gives 0.25, "0.25" gives 0.25. A lone
			// "%" has length 1, so it goes to float.Parse as is and throws.
			if ( value.Length > 1 && value[value.Length - 1] == '%' )
				return float.Parse( value.Substring( 0, value.Length - 1 ), System.Globalization.CultureInfo.InvariantCulture ) / 100;
			return float.Parse( value, System.Globalization.CultureInfo.InvariantCulture );
		}

		private void ParseUnit( List<object> unit )
		{
			var desc = new UnitDescription();
			desc.stats = new UnitStats();
			desc.stats.name = unit[(int)UnitAttribute.Name].ToString();
			desc.stats.range = float.Parse( unit[(int)UnitAttribute.Range].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.hysteresis = float.Parse( unit[(int)UnitAttribute.Hysteresis].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.dps = int.Parse( unit[(int)UnitAttribute.DPS].ToString() );
			desc.stats.magic_dps = int.Parse( unit[(int)UnitAttribute.MagicDPS].ToString() );
			desc.stats.magic_resistance = ParseFactor(unit[(int)UnitAttribute.MagicResistance].ToString());
			desc.stats.speed = float.Parse( unit[(int)UnitAttribute.Speed].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.attack_rate = float.Parse( unit[(int)UnitAttribute.AttackSpeed].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.charge = float.Parse( unit[(int)UnitAttribute.Charge].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.recover = float.Parse( unit[(int)UnitAttribute.Recover].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.radius = float.Parse( unit[(int)UnitAttribute.Size].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.hp = int.Parse( unit[(int)UnitAttribute.Hp].ToString() );
			desc.stats.hp_regen = int.Parse( unit[(int)UnitAttribute.HpRegen].ToString() );
			desc.stats.mana_reload_rate = float.Parse( unit[(int)UnitAttribute.ManaReloadRate].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.shield = float.Parse( unit[(int)UnitAttribute.Shield].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.shield_regen = float.Parse( unit[(int)UnitAttribute.ShieldRegen].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.shield_regen_time = float.Parse( unit[(int)UnitAttribute.ShieldRegenTime].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.multiplicity = int.Parse( unit[(int)UnitAttribute.Multiplicity].ToString() );
			// The same key/value list is kept as raw stat modifiers and also turned into
			// HitParams.
			desc.stats.statModifiers = Parameter.Split( unit[(int)UnitAttribute.HitParams].ToString() );
			desc.stats.hitParams = ParseHitParams(desc.stats.statModifiers);
			// An empty LifeTime cell leaves lifeTime at its default value.
			string lifetime = unit[(int)UnitAttribute.LifeTime].ToString();
			if ( !string.IsNullOrEmpty( lifetime ) )
				desc.stats.lifeTime = float.Parse( lifetime, System.Globalization.CultureInfo.InvariantCulture );
			// Spaces and line breaks are removed and empty pieces dropped, so "10, 20,\n30," gives
			// [10, 20, 30] and an empty cell gives an empty list.
			desc.stats.tier_cooldowns = unit[(int)UnitAttribute.TierCooldowns].ToString().RemoveChars( ' ', '\n', '\r' ).Split( ',' )
				.Where( s => !string.IsNullOrEmpty( s ) )
				.Select( s => float.Parse( s, System.Globalization.CultureInfo.InvariantCulture ) ).ToList();
			if ( unit[(int)UnitAttribute.Powerup].ToString().Trim().Length > 0 )
			{
				// A missing power id throws KeyNotFoundException, which drops the whole unit; the
				// unit gets its own copy of the power, so later level substitution acts on that
				// copy.
				var actionInfluence = powers[unit[(int)UnitAttribute.Powerup].ToString()].Copy();
				desc.active = actionInfluence;
			}
			if ( unit[(int)UnitAttribute.Automatic].ToString().Trim().Length > 0 )
			{
				var s = unit[(int)UnitAttribute.Automatic].ToString();
				var automaticInfluence = powers[s].Copy();
				// An automatic power needs a trigger; without one the unit is rejected.
				if ( string.IsNullOrEmpty( automaticInfluence.trigger ) )
					throw new Exception( "Automatic powerup without trigger" );
				desc.automatic = automaticInfluence;
			}
			// Missing keys in the Area cell default to 0 for radius, first and others.
			if ( unit[(int)UnitAttribute.Area].ToString().Length > 0 )
			{
				desc.stats.areaAttack = new AreaAttack();
				var area = Parameter.Split( unit[(int)UnitAttribute.Area].ToString() );
				desc.stats.areaAttack.radius = Parameter.ParseFloat( area, "radius", 0 );
				desc.stats.areaAttack.first = Parameter.ParseFloat( area, "first", 0 );
				desc.stats.areaAttack.others = Parameter.ParseFloat( area, "others", 0 );
			}
			// Only the exact text "YES" turns continuous on.
			desc.stats.continuous = unit[(int)UnitAttribute.Continuous].ToString() == "YES";
			if ( unit[(int)UnitAttribute.Projectile].ToString().Length > 0 )
			{
				var parameters = Parameter.Split( unit[(int)UnitAttribute.Projectile].ToString() );
				desc.stats.projectile_params = ParseProjectileParams( parameters );
			}
			desc.name = unit[(int)UnitAttribute.Name].ToString();

			// A name that is not a UnitCategory throws; a valid category with no case below
			// becomes GameObjectType.Unit.
			var category = (UnitCategory)Enum.Parse( typeof( UnitCategory ), unit[(int)UnitAttribute.Category].ToString() );
			switch (category)
			{
				case UnitCategory.Invoker: desc.type = GameObjectType.Invoker; break;
				case UnitCategory.Tower: desc.type = GameObjectType.Tower; break;
				case UnitCategory.Minion: desc.type = GameObjectType.Minion; break;
				case UnitCategory.Wall: desc.type = GameObjectType.Wall; break;
				case UnitCategory.Mine: desc.type = GameObjectType.Mine; break;
				default: desc.type = GameObjectType.Unit; break;
			}

			desc.stats.element = (Element)Enum.Parse( typeof( Element ), unit[(int)UnitAttribute.Element].ToString() );

			desc.unitType = UnitType.None;

			// Pending links that point to the shared power are duplicated so the copied active and
			// automatic powers also get resolved. New links are gathered in a separate list and
			// added after the loop, because adding to a List while enumerating it throws
			// InvalidOperationException.
			List<PowerParamLink> newParamLinks = new List<PowerParamLink>();
			foreach ( var link in powerParamLinks )
			{
				if ( desc.active != null && desc.active.id == link.power.id )
				{
					var newLink = link.Copy();
					newLink.power = desc.active;
					newParamLinks.Add( newLink );
				}
				if ( desc.automatic != null && desc.automatic.id == link.power.id )
				{
					var newLink = link.Copy();
					newLink.power = desc.automatic;
					newParamLinks.Add( newLink );
				}
			}
			powerParamLinks.AddRange( newParamLinks );
			desc.spawnModifier = unit[(int)UnitAttribute.SpawnModifier].ToString();

			// Add throws on a duplicate name, so the first unit with that name stays and the
			// duplicate is logged.
			units.Add( desc.name, desc );
		}

		public static ProjectileParams ParseProjectileParams( List<string> parameters )
		{
			// Defaults: speed 20, shootGround true. targetGround is true whenever "proj_ground" is
			// present, whatever its value. chain can be true only while ride is false.
			return new ProjectileParams
			{
				speed = Parameter.ParseFloat( parameters, "proj_speed", 20 ),
				miss = Parameter.ParseFloat( parameters, "miss", 0 ),
				follow = Parameter.ParseBool( parameters, "follow", false ),
				ride = Parameter.ParseBool( parameters, "ride", false ),
				shootGround = Parameter.ParseBool( parameters, "proj_shoot_ground", true ),
				targetGround = Parameter.Has( parameters, "proj_ground" ),
				groundTarget = Parameter.ParseFloat( parameters, "proj_ground", 0 ),
				chain = !Parameter.ParseBool( parameters, "ride", false ) &&
						Parameter.ParseBool( parameters, "chain", false )
			};
		}

		public static PlaceTrapPowerup.Parameters ParsePlaceTrapParams( List<string> parameters )
		{
			// launch_now defaults to true; hits and hit_cooldown default to 0.
			return new PlaceTrapPowerup.Parameters
			{
				hits = Parameter.ParseInt( parameters, "hits", 0 ),
				cooldown = Parameter.ParseFloat( parameters, "hit_cooldown", 0 ),
				launch_now = Parameter.ParseBool( parameters, "launch_now", true )
			};
		}
			
		public static HitParams ParseHitParams( List<string> parameters )
		{
			var hitParameters = new HitParams();
			hitParameters.damage = Parameter.ParseFloat( parameters, "damage", 0 );
			hitParameters.magic_damage = Parameter.ParseFloat( parameters, "magic_damage", 0 );
			// fraction and fraction_cooldown default to 1; the others default to 0 or false.
			hitParameters.fraction = Parameter.ParseInt( parameters, "fraction", 1 );
			hitParameters.fractionCooldown = Parameter.ParseFloat( parameters, "fraction_cooldown", 1 );
			hitParameters.heal = Parameter.ParseFloat( parameters, "heal", 0 );
			hitParameters.shield = Parameter.ParseFloat( parameters, "shield", 0 );
			hitParameters.stun_time = Parameter.ParseFloat( parameters, "stun_time", 0 );
			// The assignment inside the condition records whether "shove_distance" exists; if it
			// does, shove_amount is a distance, otherwise it is read from "shove_time".
			if ( hitParameters.shove_to_distance = Parameter.Has( parameters, "shove_distance" ) )
				hitParameters.shove_amount = Parameter.ParseFloat( parameters, "shove_distance", 0 );
			else
				hitParameters.shove_amount = Parameter.ParseFloat( parameters, "shove_time", 0 );
			hitParameters.shove_speed = Parameter.ParseFloat( parameters, "shove_speed", 0 );
			hitParameters.health_leech = Parameter.ParseFactor( parameters, "health_leech", 0 );
			hitParameters.shield_leech = Parameter.ParseFactor( parameters, "shield_leech", 0 );
			hitParameters.shield_piercing = Parameter.ParseBool( parameters, "shield_piercing", false );
			hitParameters.evade = Parameter.ParseFloat( parameters, "evade", 0 );
			hitParameters.unstoppable = Parameter.ParseFloat( parameters, "unstoppable", 0 );
			return hitParameters;
		}

		public static TeleportPowerup.Parameters ParseTeleportParameters( List<string> parameters )
		{
			// The destination part is parsed from the same parameter list as the spawn flag.
			return new TeleportPowerup.Parameters
			{
				destination = ParseDestinationParameters( parameters ),
				spawn = Parameter.ParseBool( parameters, "spawn", false )
			};
		}

		public static DestinationUtils.Parameters ParseDestinationParameters( List<string> parameters )
		{
			// Lane defaults to Same and the x offset to 0.
			return new DestinationUtils.Parameters
			{
				lane = Parameter.ParseEnum<DestinationUtils.Lane>( parameters, "lane", DestinationUtils.Lane.Same ),
				posXDelta = Parameter.ParseFloat( parameters, "delta", 0.0f )
			};
		}

		/// <summary>
		/// One "UnitsLevels" row: a stat modifier string applied to the named unit at the given
		/// level.
		/// </summary>
		private class UnitLevel
		{
			public string name;
			public int level;
			public string modifier;
		}

		private void ParseUnitLevels( Dictionary<string, object> dict )
		{
			var val = (List<object>)dict["UnitsLevels"];
			// A blank first cell repeats the last non-blank name: rows ("Archer", 1, …) then ("",
			// 2, …) both belong to "Archer". There is no per-row catch, so one bad row ends this
			// section.
			string prevHero = string.Empty;

			foreach ( List<object> row in val )
			{
				UnitLevel unitLevel = new UnitLevel();
				if ( row[0].ToString().Length > 0 )
					prevHero = row[0].ToString();
				unitLevel.name = prevHero;
				unitLevel.level = int.Parse( row[1].ToString() );
				unitLevel.modifier = row[2].ToString();
				levels.Add( unitLevel );
			}
		}

		private void ParseInfluences( Dictionary<string, object> dict )
		{
			var val = (List<object>)dict["Influences"];
			foreach ( List<object> row in val )
			{
				try
				{
					var influence = new Influence();
					influence.id = row[(int)InfluenceRow.Id].ToString();
					// Type must parse as InfluenceType; a failure is logged with the row id and
					// the influence is skipped.
					influence.type = (InfluenceType)Enum.Parse( typeof( InfluenceType ), row[(int)InfluenceRow.Type].ToString() );
					var parameters = Parameter.Split( row[(int)InfluenceRow.Params].ToString() );
					influence.distance = Parameter.ParseFloat( parameters, "distance", 0 );
					influence.radius = Parameter.ParseFloat( parameters, "radius", 0 );
					influence.count = Parameter.ParseInt( parameters, "count", 0 );

					// Each boolean key found true adds its flag; an absent key adds nothing.
					if ( Parameter.ParseBool( parameters, "elasticTarget", false ) )
						influence.flags |= InfluenceFlags.ElasticTarget;
					if ( Parameter.ParseBool( parameters, "sort", false ) )
						influence.flags |= InfluenceFlags.Sort;
					if ( Parameter.ParseBool(parameters, "forceSameLane", false)  )
						influence.flags |= InfluenceFlags.ForceSameLane;
					if ( Parameter.ParseBool(parameters, "forceSameLaneValue", false)  )
						influence.flags |= InfluenceFlags.ForceSameLaneValue;
					if ( Parameter.ParseBool( parameters, "all", false ) )
						influence.flags |= InfluenceFlags.All;
					if ( Parameter.ParseBool( parameters, "regularAttackRange", false ) )
						influence.flags |= InfluenceFlags.RegularAttackRange;
					if ( Parameter.ParseBool( parameters, "onlyChildren", false ) )
						influence.flags |= InfluenceFlags.AffectOnlyChildren;

					string sidestr = row[(int)InfluenceRow.Side].ToString();
					// An empty Side cell means Both.
					influence.side = sidestr.Count() > 0 ? (InfluenceSide)Enum.Parse(typeof(InfluenceSide), sidestr) : InfluenceSide.Both;
					// Units and Block are flag lists of GameObjectType names, parsed with
					// TextUtils.FirstCaps applied to each name.
					influence.units = (GameObjectType)TextUtils.ParseFlags<GameObjectType>(row[(int)InfluenceRow.Units].ToString(), TextUtils.FirstCaps);
					influence.block = (GameObjectType)TextUtils.ParseFlags<GameObjectType>(row[(int)InfluenceRow.Block].ToString(), TextUtils.FirstCaps);
					influence.sortFormula = row[(int)InfluenceRow.SortFormula].ToString();
					influences.Add( influence.id, influence );
				}
				catch ( Exception e )
				{
					Logger.LogError( "Influence: " + row[(int)InfluenceRow.Id].ToString() + ": " + e.Message + "\n" + e.StackTrace );
				}
			}
		}

		private void ParsePowers( Dictionary<string, object> dict )
		{
			// Each row is parsed on its own; one that throws is logged with its id and not added.
			var val = (List<object>)dict["Powers"];

			foreach ( List<object> row in val )
			{
				try
				{
					ParsePower( row );
				}
				catch ( Exception e )
				{
					Logger.LogError( "Power: " + row[(int)PowerAttr.Id].ToString() + ": " + e.Message + "\n" + e.StackTrace );
				}
			}
		}

		private void ParsePower( List<object> power )
		{
			var desc = new UnitPower();
			desc.id = power[(int)PowerAttr.Id].ToString();
			// The influence id must already exist, which is why influences are parsed before
			// powers.
			desc.influence = influences[power[(int)PowerAttr.Influence].ToString()];
			desc.action = (ActionType)Enum.Parse( typeof( ActionType ), power[(int)PowerAttr.Action].ToString() );
			if ( !string.IsNullOrEmpty( power[(int)PowerAttr.ProjectileInfluence].ToString() ) )
				desc.projectile_influence = influences[power[(int)PowerAttr.ProjectileInfluence].ToString()];
			// A projectile power without a projectile influence is logged but still added.
			if ( desc.action == ActionType.Projectile && desc.projectile_influence == null )
				Logger.LogError( "Missing influence in Projectile powerup: " + desc.id );
			desc.trigger = power[(int)PowerAttr.Trigger].ToString();
			// An empty Cost cell means 0; Charge, Recover, Cooldown and NoReturn must hold
			// numbers.
			desc.cost = power[(int)PowerAttr.Cost].ToString().Length > 0 ? int.Parse( power[(int)PowerAttr.Cost].ToString() ) : 0;
			desc.charge = float.Parse( power[(int)PowerAttr.Charge].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.recover = float.Parse( power[(int)PowerAttr.Recover].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.cooldown = float.Parse( power[(int)PowerAttr.Cooldown].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.noReturn = float.Parse( power[(int)PowerAttr.NoReturn].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.parameters = Parameter.Split( power[(int)PowerAttr.Parameters].ToString() );

			// Unit parameters and chained powers are resolved later from the pending link, since
			// the units are parsed after powers and a chained power may sit in a later row.
			desc.unitParameter = null;

			string unitParameter = power[(int)PowerAttr.UnitParameter].ToString();
			string chainedPower = power[(int)PowerAttr.ChainedPower].ToString();
			if ( !string.IsNullOrEmpty( unitParameter ) || !string.IsNullOrEmpty( chainedPower ) )
				powerParamLinks.Add( new PowerParamLink( desc, unitParameter, chainedPower ) );

			// Always adds exactly ten level values, Level1 through Level10; a blank cell stands
			// for 1.
			for ( int i = (int)PowerAttr.Level1; i < (int)PowerAttr.Level10 + 1; ++i )
			{
				desc.levels.Add( !string.IsNullOrEmpty( power[i].ToString() ) ?
					float.Parse( power[i].ToString(), System.Globalization.CultureInfo.InvariantCulture ) :
					1
				);
			}
			// Reads up to three visual stats and stops at the first column that is absent from the
			// row or empty.
			for ( int i = (int)PowerAttr.VisualStat1; i <= (int)PowerAttr.VisualStat3; ++i )
			{
				if ( power.Count <= i )
					break;
				if ( string.IsNullOrEmpty( power[i].ToString() ) )
					break;
				var stat_parameters = Parameter.Split( power[i].ToString() );
				var visualStat = new UnitPowerVisualStat();
				visualStat.icon = Parameter.ParseString( stat_parameters, "icon", string.Empty );
				visualStat.text = Parameter.ParseString( stat_parameters, "text", string.Empty );
				visualStat.text_parameters = Parameter.ParseString( stat_parameters, "text_params", string.Empty );
				visualStat.text_tooltip = Parameter.ParseString( stat_parameters, "tooltip", string.Empty );
				desc.visualStats.Add( visualStat );
			}
			// Column 0 is the Id column, so the key is the power id.
			powers.Add( power[0].ToString(), desc );
		}

		private void LinkPowerParameters()
		{
			foreach ( var link in powerParamLinks )
			{
				if ( link.power != null )
				{
					try
					{
						if (!string.IsNullOrEmpty(link.unitParameter))
						{
							// The comma-separated unit names, with whitespace removed, are
							// resolved through units; an unknown name throws, is logged, and also
							// skips the chained power step below.
							link.power.unitParameter = link.unitParameter.RemoveChars(' ', '\n', '\r', '\t').Split(',')
								.Where(s => !string.IsNullOrEmpty(s)).Select(s => units[s]).ToList();
						}
						if ( !string.IsNullOrEmpty( link.chainedPower ) )
							link.power.chainPower = powers[link.chainedPower];
					}
					catch ( Exception e )
					{
						Logger.LogError( "Linking power parameters: " + link.power.id + ": " + e.ToString() + "\n" + e.StackTrace );
					}
				}
			}
			// Cleared so the links are not resolved again.
			powerParamLinks.Clear();
		}

		private void ParseTiers( Dictionary<string, object> dict )
		{
			// There is no per-row catch, so one bad row ends parsing of the remaining tiers.
			var val = (List<object>)dict["Tiers"];
			foreach ( List<object> row in val )
			{
				var desc = new Tier();
				desc.time = int.Parse( row[(int)TierColumn.time].ToString() );
				desc.spawnMinionAutoCooldown = int.Parse( row[(int)TierColumn.spawn_minion_cooldown].ToString() );
				desc.manaReloadMultiplier = float.Parse( row[(int)TierColumn.mana_reload_multiplier].ToString(), System.Globalization.CultureInfo.InvariantCulture );
				desc.spawnModifier = row[(int)TierColumn.spawn_modifier].ToString();
				tiers.Add( desc );
			}
		}

		private void ParseGlobals( Dictionary<string, object> dict )
		{
			var val = (List<object>)dict["Globals"];
			foreach ( List<object> row in val )
			{
				try
				{
					string name = row[0].ToString();
					string value = row[1].ToString();
					float test;
					// NumberStyles.Float lets "1.5" or "1e3" go into globals; text such as "abc"
					// goes into globalStrings. A duplicate name throws on Add and is logged.
					if ( float.TryParse( value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out test ) )
						globals.Add( name, test );
					else
						globalStrings.Add( name, value );
				}
				catch ( Exception e )
				{
					Logger.LogError( "Global: " + row[0].ToString() + ": " + e.ToString() + "\n" + e.StackTrace );
				}
			}
		}

		/// <summary>
		/// Pairs a power chain with the level used to pick its level value.
		/// </summary>
		private struct PowerLevel
		{
			public PowerLevel(UnitPower power, int level, PowerType type)
			{
				this.power = power;
				this.level = level;
				this.type = type;
			}

			public UnitPower power;
			public int level;
			public PowerType type;
		}

		/// <summary>
		/// Applies the level row for this unit's name and level, then picks a level value for the
		/// active and automatic power chains and puts it in place of "{L}". A null serviceUnit
		/// means level 0 and power level 0. The description's stats and powers are changed in
		/// place. SingleOrDefault throws if two level rows share the same name and level.
		/// </summary>
		public void ApplyLevelModifiers(Unit serviceUnit, UnitDescription description)
		{
			description.level = serviceUnit == null ? 0 : serviceUnit.level;
			var powerLevel = serviceUnit == null ? 0 : serviceUnit.power_level;
			var levelDescription = levels.SingleOrDefault(o => o.name == description.name && o.level == description.level);

			if ( levelDescription != null )
			{
				var modifier = StatsComponent.ParseModifiers( Parameter.Split( levelDescription.modifier ), false );
				// The current stats are both the source and the ref target of the modification.
				StatsComponent.Modify( modifier, ref description.stats, description.stats );
			}

			var powerLevels = new List<PowerLevel>();
			// The active power uses the unit's power_level, the automatic power uses the unit
			// level.
			powerLevels.Add( new PowerLevel( description.active, powerLevel, PowerType.Active ) );
			powerLevels.Add( new PowerLevel( description.automatic, description.level, PowerType.Automatic ) );

			foreach ( var pl in powerLevels )
			{
				// Walks each power and then its chain of chained powers, all at the same level.
				for ( var p = pl.power; p != null; p = p.chainPower )
				{
					// Turns a 1-based level into an index into the ten level values: 0 or less
					// gives 0, 3 gives 2, and 12 (past the end) gives 9, the last one.
					int level = pl.level <= 0 ? 0
						: pl.level > p.levels.Count ? p.levels.Count - 1
						: pl.level - 1;
					// Once replaced, "{L}" is gone from the trigger, so a later call on the same
					// power leaves the trigger unchanged.
					p.trigger = p.trigger.Replace( "{L}", p.levels[level].ToString() );
					p.parameters = Parameter.Replace( p.parameters, p.levels[level], "{L}" );
					if ( p.unitParameter != null && p.unitParameter.Count > 0 )
					{
						// Units summoned by the power take the "level" parameter if present,
						// otherwise the caller's level, and get their own level modifiers through
						// a recursive call with a temporary Unit.
						level = Parameter.ParseInt( p.parameters, "level", pl.level );
						foreach ( var u in p.unitParameter )
						{
							var unit = new Unit();
							unit.name = u.name;
							unit.level = level;
							unit.power_level = level;
							ApplyLevelModifiers( unit, u );
						}
					}
				}
			}
		}

		private void ParseBonuses( Dictionary<string, object> dict )
		{
			// Rows with an empty name are skipped; a failing row is logged with its name.
			var val = (List<object>)dict["Bonuses"];
			foreach ( List<object> row in val )
			{
				var bonusName = row[0].ToString();
				if ( !string.IsNullOrEmpty( bonusName ) )
				{
					try
					{
						ParseBonus( row );
					}
					catch ( Exception e )
					{
						Logger.LogError( "Bonus: " + bonusName + ": " + e.Message + "\n" + e.StackTrace );
					}
				}
			}
		}

		private void ParseBonus( List<object> item )
		{
			var desc = new UnitDescription();
			var name = item[0].ToString();

			// The description is added to units before its fields are parsed.
			units.Add( name, desc );
			desc.name = name;
			desc.stats = new UnitStats();
			desc.stats.name = name;

			// The hp column fills resistance and the anticipation column fills charge.
			desc.stats.resistance = float.Parse( item[(int)BonusColumns.hp].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.range = float.Parse( item[(int)BonusColumns.range].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.multiplicity = int.Parse( item[(int)BonusColumns.multiplicity].ToString() );
			// The type text is parsed as a BonusTypes name and its numeric value is cast to
			// GameObjectType.
			desc.type = (GameObjectType)Enum.Parse( typeof( BonusTypes ), item[(int)BonusColumns.type].ToString() );
			desc.stats.radius = float.Parse( item[(int)BonusColumns.size].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			desc.stats.charge = float.Parse( item[(int)BonusColumns.anticipation].ToString(), System.Globalization.CultureInfo.InvariantCulture );
			if ( item[(int)BonusColumns.effect].ToString().Trim().Length > 0 )
			{
				var actionInfluence = powers[item[(int)BonusColumns.effect].ToString()].Copy();
				desc.active = actionInfluence;
			}

			// Same link duplication as in ParseUnit, for the active effect only.
			List<PowerParamLink> newParamLinks = new List<PowerParamLink>();
			foreach ( var link in powerParamLinks )
			{
				if ( desc.active != null && desc.active.id == link.power.id )
				{
					var newLink = link.Copy();
					newLink.power = desc.active;
					newParamLinks.Add( newLink );
				}
			}
			powerParamLinks.AddRange( newParamLinks );
		}

		internal static WavePowerup.Parameters ParseWaveParameters( List<string> parameters )
		{
			// Defaults: speed 30, lanes Same, useUnitRadius false.
			return new WavePowerup.Parameters
			{
				speed = Parameter.ParseFloat( parameters, "wave_speed", 30 ),
				lanes = Parameter.ParseEnum<WavePowerup.Parameters.Lanes>( parameters, "wave_lanes", WavePowerup.Parameters.Lanes.Same ),
                useUnitRadius = Parameter.ParseBool( parameters, "useUnitRadius", false )
			};
		}
	}
}
