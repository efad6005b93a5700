/*
 * Gives a fixed width and height for each building image key, such as "farm_l3" or
 * "stronghold_front", or 0 by 0 for an unknown key. Two static Hashtables, one for widths and one
 * for heights, share the same keys and are filled by init on the first call to Get. After that,
 * every lookup reads the tables without changing them.
 */
using System;
using System.Collections;
using DB;

/// <summary>
/// Static only, so there is one table pair for the whole program.
/// </summary>
public class CityBuildingDims
{
	/// <summary>
	/// Maps key to boxed int width, and holds exactly the same keys as dimy.
	/// </summary>
	private static Hashtable dimx = new Hashtable();

	/// <summary>
	/// Maps key to boxed int height, and is kept in step with dimx entry by entry.
	/// </summary>
	private static Hashtable dimy = new Hashtable();

	/// <summary>
	/// Guards init, because Hashtable.Add throws ArgumentException on a duplicate key, so filling
	/// the tables a second time would fail.
	/// </summary>
	private static bool _inited = false;

	/// <summary>
	/// Runs once, from the first call to Get. Each entry adds the same key to dimx and then to
	/// dimy, so any new key has to go into both tables or Get will throw when it reads dimy.
	/// </summary>
	private static void init()
	{
		// The flag is set before the adds.
		CityBuildingDims._inited = true;
		// Altar has only a level 1 entry, so "altar_l2" is unknown and Get returns 0 by 0 for it.
		CityBuildingDims.dimx.Add("altar_l1", 312);
		CityBuildingDims.dimy.Add("altar_l1", 265);
		// Keys take the form type + "_l" + level. All eight barracks levels share width 361, while
		// the height goes 220, 225, 263, 263, 263, 276, 276, 276.
		CityBuildingDims.dimx.Add("barracks_l1", 361);
		CityBuildingDims.dimy.Add("barracks_l1", 220);
		CityBuildingDims.dimx.Add("barracks_l2", 361);
		CityBuildingDims.dimy.Add("barracks_l2", 225);
		CityBuildingDims.dimx.Add("barracks_l3", 361);
		CityBuildingDims.dimy.Add("barracks_l3", 263);
		CityBuildingDims.dimx.Add("barracks_l4", 361);
		CityBuildingDims.dimy.Add("barracks_l4", 263);
		CityBuildingDims.dimx.Add("barracks_l5", 361);
		CityBuildingDims.dimy.Add("barracks_l5", 263);
		CityBuildingDims.dimx.Add("barracks_l6", 361);
		CityBuildingDims.dimy.Add("barracks_l6", 276);
		CityBuildingDims.dimx.Add("barracks_l7", 361);
		CityBuildingDims.dimy.Add("barracks_l7", 276);
		CityBuildingDims.dimx.Add("barracks_l8", 361);
		CityBuildingDims.dimy.Add("barracks_l8", 276);
		// Embassy sizes vary in both directions, for example "embassy_l2" gives 345 by 230 and
		// "embassy_l3" gives 344 by 246, so width does not always rise with level.
		CityBuildingDims.dimx.Add("embassy_l1", 329);
		CityBuildingDims.dimy.Add("embassy_l1", 230);
		CityBuildingDims.dimx.Add("embassy_l2", 345);
		CityBuildingDims.dimy.Add("embassy_l2", 230);
		CityBuildingDims.dimx.Add("embassy_l3", 344);
		CityBuildingDims.dimy.Add("embassy_l3", 246);
		CityBuildingDims.dimx.Add("embassy_l4", 345);
		CityBuildingDims.dimy.Add("embassy_l4", 249);
		CityBuildingDims.dimx.Add("embassy_l5", 343);
		CityBuildingDims.dimy.Add("embassy_l5", 262);
		CityBuildingDims.dimx.Add("embassy_l6", 352);
		CityBuildingDims.dimy.Add("embassy_l6", 262);
		CityBuildingDims.dimx.Add("embassy_l7", 352);
		CityBuildingDims.dimy.Add("embassy_l7", 270);
		CityBuildingDims.dimx.Add("embassy_l8", 353);
		CityBuildingDims.dimy.Add("embassy_l8", 290);
		// Farm goes from 339 by 254 at level 1 to 375 by 317 at level 8, and levels 5 and 6 are
		// the same at 375 by 295.
		CityBuildingDims.dimx.Add("farm_l1", 339);
		CityBuildingDims.dimy.Add("farm_l1", 254);
		CityBuildingDims.dimx.Add("farm_l2", 373);
		CityBuildingDims.dimy.Add("farm_l2", 258);
		CityBuildingDims.dimx.Add("farm_l3", 373);
		CityBuildingDims.dimy.Add("farm_l3", 277);
		CityBuildingDims.dimx.Add("farm_l4", 374);
		CityBuildingDims.dimy.Add("farm_l4", 293);
		CityBuildingDims.dimx.Add("farm_l5", 375);
		CityBuildingDims.dimy.Add("farm_l5", 295);
		CityBuildingDims.dimx.Add("farm_l6", 375);
		CityBuildingDims.dimy.Add("farm_l6", 295);
		CityBuildingDims.dimx.Add("farm_l7", 375);
		CityBuildingDims.dimy.Add("farm_l7", 306);
		CityBuildingDims.dimx.Add("farm_l8", 375);
		CityBuildingDims.dimy.Add("farm_l8", 317);
		// The forge height drops from 286 at level 7 to 285 at level 8, so callers cannot assume
		// that sizes grow with level.
		CityBuildingDims.dimx.Add("forge_l1", 307);
		CityBuildingDims.dimy.Add("forge_l1", 254);
		CityBuildingDims.dimx.Add("forge_l2", 309);
		CityBuildingDims.dimy.Add("forge_l2", 255);
		CityBuildingDims.dimx.Add("forge_l3", 309);
		CityBuildingDims.dimy.Add("forge_l3", 257);
		CityBuildingDims.dimx.Add("forge_l4", 309);
		CityBuildingDims.dimy.Add("forge_l4", 257);
		CityBuildingDims.dimx.Add("forge_l5", 309);
		CityBuildingDims.dimy.Add("forge_l5", 267);
		CityBuildingDims.dimx.Add("forge_l6", 329);
		CityBuildingDims.dimy.Add("forge_l6", 285);
		CityBuildingDims.dimx.Add("forge_l7", 329);
		CityBuildingDims.dimy.Add("forge_l7", 286);
		CityBuildingDims.dimx.Add("forge_l8", 329);
		CityBuildingDims.dimy.Add("forge_l8", 285);
		// Hero tower has the smallest level 1 height in the table, 187, and reaches 359 by 334 at
		// level 8.
		CityBuildingDims.dimx.Add("hero_tower_l1", 323);
		CityBuildingDims.dimy.Add("hero_tower_l1", 187);
		CityBuildingDims.dimx.Add("hero_tower_l2", 326);
		CityBuildingDims.dimy.Add("hero_tower_l2", 221);
		CityBuildingDims.dimx.Add("hero_tower_l3", 334);
		CityBuildingDims.dimy.Add("hero_tower_l3", 274);
		CityBuildingDims.dimx.Add("hero_tower_l4", 351);
		CityBuildingDims.dimy.Add("hero_tower_l4", 285);
		CityBuildingDims.dimx.Add("hero_tower_l5", 349);
		CityBuildingDims.dimy.Add("hero_tower_l5", 303);
		CityBuildingDims.dimx.Add("hero_tower_l6", 357);
		CityBuildingDims.dimy.Add("hero_tower_l6", 337);
		CityBuildingDims.dimx.Add("hero_tower_l7", 360);
		CityBuildingDims.dimy.Add("hero_tower_l7", 335);
		CityBuildingDims.dimx.Add("hero_tower_l8", 359);
		CityBuildingDims.dimy.Add("hero_tower_l8", 334);
		// Hospital width stays at 384 from level 4 on, and only the height changes after that.
		CityBuildingDims.dimx.Add("hospital_l1", 317);
		CityBuildingDims.dimy.Add("hospital_l1", 250);
		CityBuildingDims.dimx.Add("hospital_l2", 352);
		CityBuildingDims.dimy.Add("hospital_l2", 259);
		CityBuildingDims.dimx.Add("hospital_l3", 376);
		CityBuildingDims.dimy.Add("hospital_l3", 261);
		CityBuildingDims.dimx.Add("hospital_l4", 384);
		CityBuildingDims.dimy.Add("hospital_l4", 262);
		CityBuildingDims.dimx.Add("hospital_l5", 384);
		CityBuildingDims.dimy.Add("hospital_l5", 262);
		CityBuildingDims.dimx.Add("hospital_l6", 384);
		CityBuildingDims.dimy.Add("hospital_l6", 295);
		CityBuildingDims.dimx.Add("hospital_l7", 384);
		CityBuildingDims.dimy.Add("hospital_l7", 311);
		CityBuildingDims.dimx.Add("hospital_l8", 384);
		CityBuildingDims.dimy.Add("hospital_l8", 311);
		// House width is not ordered by level: level 2 is 365 wide and level 3 is 357.
		CityBuildingDims.dimx.Add("house_l1", 330);
		CityBuildingDims.dimy.Add("house_l1", 249);
		CityBuildingDims.dimx.Add("house_l2", 365);
		CityBuildingDims.dimy.Add("house_l2", 250);
		CityBuildingDims.dimx.Add("house_l3", 357);
		CityBuildingDims.dimy.Add("house_l3", 250);
		CityBuildingDims.dimx.Add("house_l4", 358);
		CityBuildingDims.dimy.Add("house_l4", 259);
		CityBuildingDims.dimx.Add("house_l5", 358);
		CityBuildingDims.dimy.Add("house_l5", 254);
		CityBuildingDims.dimx.Add("house_l6", 366);
		CityBuildingDims.dimy.Add("house_l6", 255);
		CityBuildingDims.dimx.Add("house_l7", 365);
		CityBuildingDims.dimy.Add("house_l7", 277);
		CityBuildingDims.dimx.Add("house_l8", 378);
		CityBuildingDims.dimy.Add("house_l8", 295);
		// Lumber mill levels 1 to 4 are all 378 by 284, after which the size changes at each
		// level.
		CityBuildingDims.dimx.Add("lumber_mill_l1", 378);
		CityBuildingDims.dimy.Add("lumber_mill_l1", 284);
		CityBuildingDims.dimx.Add("lumber_mill_l2", 378);
		CityBuildingDims.dimy.Add("lumber_mill_l2", 284);
		CityBuildingDims.dimx.Add("lumber_mill_l3", 378);
		CityBuildingDims.dimy.Add("lumber_mill_l3", 284);
		CityBuildingDims.dimx.Add("lumber_mill_l4", 378);
		CityBuildingDims.dimy.Add("lumber_mill_l4", 284);
		CityBuildingDims.dimx.Add("lumber_mill_l5", 372);
		CityBuildingDims.dimy.Add("lumber_mill_l5", 283);
		CityBuildingDims.dimx.Add("lumber_mill_l6", 375);
		CityBuildingDims.dimy.Add("lumber_mill_l6", 283);
		CityBuildingDims.dimx.Add("lumber_mill_l7", 382);
		CityBuildingDims.dimy.Add("lumber_mill_l7", 292);
		CityBuildingDims.dimx.Add("lumber_mill_l8", 383);
		CityBuildingDims.dimy.Add("lumber_mill_l8", 295);
		// Every marketplace level is 351 wide, and the height climbs from 239 to 335.
		CityBuildingDims.dimx.Add("marketplace_l1", 351);
		CityBuildingDims.dimy.Add("marketplace_l1", 239);
		CityBuildingDims.dimx.Add("marketplace_l2", 351);
		CityBuildingDims.dimy.Add("marketplace_l2", 260);
		CityBuildingDims.dimx.Add("marketplace_l3", 351);
		CityBuildingDims.dimy.Add("marketplace_l3", 269);
		CityBuildingDims.dimx.Add("marketplace_l4", 351);
		CityBuildingDims.dimy.Add("marketplace_l4", 290);
		CityBuildingDims.dimx.Add("marketplace_l5", 351);
		CityBuildingDims.dimy.Add("marketplace_l5", 290);
		CityBuildingDims.dimx.Add("marketplace_l6", 351);
		CityBuildingDims.dimy.Add("marketplace_l6", 304);
		CityBuildingDims.dimx.Add("marketplace_l7", 351);
		CityBuildingDims.dimy.Add("marketplace_l7", 332);
		CityBuildingDims.dimx.Add("marketplace_l8", 351);
		CityBuildingDims.dimy.Add("marketplace_l8", 335);
		// Mine width jumps to 361 at level 6 and falls back to 347 at level 7.
		CityBuildingDims.dimx.Add("mine_l1", 328);
		CityBuildingDims.dimy.Add("mine_l1", 214);
		CityBuildingDims.dimx.Add("mine_l2", 347);
		CityBuildingDims.dimy.Add("mine_l2", 214);
		CityBuildingDims.dimx.Add("mine_l3", 347);
		CityBuildingDims.dimy.Add("mine_l3", 223);
		CityBuildingDims.dimx.Add("mine_l4", 347);
		CityBuildingDims.dimy.Add("mine_l4", 223);
		CityBuildingDims.dimx.Add("mine_l5", 347);
		CityBuildingDims.dimy.Add("mine_l5", 243);
		CityBuildingDims.dimx.Add("mine_l6", 361);
		CityBuildingDims.dimy.Add("mine_l6", 277);
		CityBuildingDims.dimx.Add("mine_l7", 347);
		CityBuildingDims.dimy.Add("mine_l7", 277);
		CityBuildingDims.dimx.Add("mine_l8", 350);
		CityBuildingDims.dimy.Add("mine_l8", 277);
		// Prison ends at 393 by 299 for level 8, and "prison_l6" has the same width.
		CityBuildingDims.dimx.Add("prison_l1", 338);
		CityBuildingDims.dimy.Add("prison_l1", 289);
		CityBuildingDims.dimx.Add("prison_l2", 361);
		CityBuildingDims.dimy.Add("prison_l2", 290);
		CityBuildingDims.dimx.Add("prison_l3", 360);
		CityBuildingDims.dimy.Add("prison_l3", 291);
		CityBuildingDims.dimx.Add("prison_l4", 365);
		CityBuildingDims.dimy.Add("prison_l4", 290);
		CityBuildingDims.dimx.Add("prison_l5", 385);
		CityBuildingDims.dimy.Add("prison_l5", 298);
		CityBuildingDims.dimx.Add("prison_l6", 393);
		CityBuildingDims.dimy.Add("prison_l6", 296);
		CityBuildingDims.dimx.Add("prison_l7", 391);
		CityBuildingDims.dimy.Add("prison_l7", 296);
		CityBuildingDims.dimx.Add("prison_l8", 393);
		CityBuildingDims.dimy.Add("prison_l8", 299);
		// Every pve_portal level is 268 wide, and the height rises at each step, from 247 to 362.
		CityBuildingDims.dimx.Add("pve_portal_l1", 268);
		CityBuildingDims.dimy.Add("pve_portal_l1", 247);
		CityBuildingDims.dimx.Add("pve_portal_l2", 268);
		CityBuildingDims.dimy.Add("pve_portal_l2", 278);
		CityBuildingDims.dimx.Add("pve_portal_l3", 268);
		CityBuildingDims.dimy.Add("pve_portal_l3", 282);
		CityBuildingDims.dimx.Add("pve_portal_l4", 268);
		CityBuildingDims.dimy.Add("pve_portal_l4", 287);
		CityBuildingDims.dimx.Add("pve_portal_l5", 268);
		CityBuildingDims.dimy.Add("pve_portal_l5", 309);
		CityBuildingDims.dimx.Add("pve_portal_l6", 268);
		CityBuildingDims.dimy.Add("pve_portal_l6", 327);
		CityBuildingDims.dimx.Add("pve_portal_l7", 268);
		CityBuildingDims.dimy.Add("pve_portal_l7", 336);
		CityBuildingDims.dimx.Add("pve_portal_l8", 268);
		CityBuildingDims.dimy.Add("pve_portal_l8", 362);
		// Range holds exactly the same sizes as barracks at each level, so Get("range_l4") and
		// Get("barracks_l4") both give 361 by 263.
		CityBuildingDims.dimx.Add("range_l1", 361);
		CityBuildingDims.dimy.Add("range_l1", 220);
		CityBuildingDims.dimx.Add("range_l2", 361);
		CityBuildingDims.dimy.Add("range_l2", 225);
		CityBuildingDims.dimx.Add("range_l3", 361);
		CityBuildingDims.dimy.Add("range_l3", 263);
		CityBuildingDims.dimx.Add("range_l4", 361);
		CityBuildingDims.dimy.Add("range_l4", 263);
		CityBuildingDims.dimx.Add("range_l5", 361);
		CityBuildingDims.dimy.Add("range_l5", 263);
		CityBuildingDims.dimx.Add("range_l6", 361);
		CityBuildingDims.dimy.Add("range_l6", 276);
		CityBuildingDims.dimx.Add("range_l7", 361);
		CityBuildingDims.dimy.Add("range_l7", 276);
		CityBuildingDims.dimx.Add("range_l8", 361);
		CityBuildingDims.dimy.Add("range_l8", 276);
		// Sanctum also copies the barracks sizes level for level.
		CityBuildingDims.dimx.Add("sanctum_l1", 361);
		CityBuildingDims.dimy.Add("sanctum_l1", 220);
		CityBuildingDims.dimx.Add("sanctum_l2", 361);
		CityBuildingDims.dimy.Add("sanctum_l2", 225);
		CityBuildingDims.dimx.Add("sanctum_l3", 361);
		CityBuildingDims.dimy.Add("sanctum_l3", 263);
		CityBuildingDims.dimx.Add("sanctum_l4", 361);
		CityBuildingDims.dimy.Add("sanctum_l4", 263);
		CityBuildingDims.dimx.Add("sanctum_l5", 361);
		CityBuildingDims.dimy.Add("sanctum_l5", 263);
		CityBuildingDims.dimx.Add("sanctum_l6", 361);
		CityBuildingDims.dimy.Add("sanctum_l6", 276);
		CityBuildingDims.dimx.Add("sanctum_l7", 361);
		CityBuildingDims.dimy.Add("sanctum_l7", 276);
		CityBuildingDims.dimx.Add("sanctum_l8", 361);
		CityBuildingDims.dimy.Add("sanctum_l8", 276);
		// Stables copies the barracks sizes too, so "stables_l6" gives 361 by 276.
		CityBuildingDims.dimx.Add("stables_l1", 361);
		CityBuildingDims.dimy.Add("stables_l1", 220);
		CityBuildingDims.dimx.Add("stables_l2", 361);
		CityBuildingDims.dimy.Add("stables_l2", 225);
		CityBuildingDims.dimx.Add("stables_l3", 361);
		CityBuildingDims.dimy.Add("stables_l3", 263);
		CityBuildingDims.dimx.Add("stables_l4", 361);
		CityBuildingDims.dimy.Add("stables_l4", 263);
		CityBuildingDims.dimx.Add("stables_l5", 361);
		CityBuildingDims.dimy.Add("stables_l5", 263);
		CityBuildingDims.dimx.Add("stables_l6", 361);
		CityBuildingDims.dimy.Add("stables_l6", 276);
		CityBuildingDims.dimx.Add("stables_l7", 361);
		CityBuildingDims.dimy.Add("stables_l7", 276);
		CityBuildingDims.dimx.Add("stables_l8", 361);
		CityBuildingDims.dimy.Add("stables_l8", 276);
		// Storehouse width shrinks from 354 at level 1 to 345 at levels 6 to 8, while the height
		// grows to 242.
		CityBuildingDims.dimx.Add("storehouse_l1", 354);
		CityBuildingDims.dimy.Add("storehouse_l1", 206);
		CityBuildingDims.dimx.Add("storehouse_l2", 349);
		CityBuildingDims.dimy.Add("storehouse_l2", 206);
		CityBuildingDims.dimx.Add("storehouse_l3", 350);
		CityBuildingDims.dimy.Add("storehouse_l3", 211);
		CityBuildingDims.dimx.Add("storehouse_l4", 347);
		CityBuildingDims.dimy.Add("storehouse_l4", 230);
		CityBuildingDims.dimx.Add("storehouse_l5", 347);
		CityBuildingDims.dimy.Add("storehouse_l5", 228);
		CityBuildingDims.dimx.Add("storehouse_l6", 345);
		CityBuildingDims.dimy.Add("storehouse_l6", 228);
		CityBuildingDims.dimx.Add("storehouse_l7", 345);
		CityBuildingDims.dimy.Add("storehouse_l7", 236);
		CityBuildingDims.dimx.Add("storehouse_l8", 345);
		CityBuildingDims.dimy.Add("storehouse_l8", 242);
		// This key has no level suffix and is much smaller than the stronghold levels.
		CityBuildingDims.dimx.Add("stronghold_front", 54);
		CityBuildingDims.dimy.Add("stronghold_front", 52);
		// All eight stronghold levels give 870 by 786, which is the largest size in the table.
		CityBuildingDims.dimx.Add("stronghold_l1", 870);
		CityBuildingDims.dimy.Add("stronghold_l1", 786);
		CityBuildingDims.dimx.Add("stronghold_l2", 870);
		CityBuildingDims.dimy.Add("stronghold_l2", 786);
		CityBuildingDims.dimx.Add("stronghold_l3", 870);
		CityBuildingDims.dimy.Add("stronghold_l3", 786);
		CityBuildingDims.dimx.Add("stronghold_l4", 870);
		CityBuildingDims.dimy.Add("stronghold_l4", 786);
		CityBuildingDims.dimx.Add("stronghold_l5", 870);
		CityBuildingDims.dimy.Add("stronghold_l5", 786);
		CityBuildingDims.dimx.Add("stronghold_l6", 870);
		CityBuildingDims.dimy.Add("stronghold_l6", 786);
		CityBuildingDims.dimx.Add("stronghold_l7", 870);
		CityBuildingDims.dimy.Add("stronghold_l7", 786);
		CityBuildingDims.dimx.Add("stronghold_l8", 870);
		CityBuildingDims.dimy.Add("stronghold_l8", 786);
		// University height drops slightly from 251 at level 2 to 250 at level 3.
		CityBuildingDims.dimx.Add("university_l1", 321);
		CityBuildingDims.dimy.Add("university_l1", 224);
		CityBuildingDims.dimx.Add("university_l2", 320);
		CityBuildingDims.dimy.Add("university_l2", 251);
		CityBuildingDims.dimx.Add("university_l3", 337);
		CityBuildingDims.dimy.Add("university_l3", 250);
		CityBuildingDims.dimx.Add("university_l4", 340);
		CityBuildingDims.dimy.Add("university_l4", 252);
		CityBuildingDims.dimx.Add("university_l5", 348);
		CityBuildingDims.dimy.Add("university_l5", 255);
		CityBuildingDims.dimx.Add("university_l6", 335);
		CityBuildingDims.dimy.Add("university_l6", 284);
		CityBuildingDims.dimx.Add("university_l7", 336);
		CityBuildingDims.dimy.Add("university_l7", 282);
		CityBuildingDims.dimx.Add("university_l8", 345);
		CityBuildingDims.dimy.Add("university_l8", 282);
		// All eight walls levels give 367 by 480, the only entries here that are taller than they
		// are wide apart from the stronghold_front piece.
		CityBuildingDims.dimx.Add("walls_l1", 367);
		CityBuildingDims.dimy.Add("walls_l1", 480);
		CityBuildingDims.dimx.Add("walls_l2", 367);
		CityBuildingDims.dimy.Add("walls_l2", 480);
		CityBuildingDims.dimx.Add("walls_l3", 367);
		CityBuildingDims.dimy.Add("walls_l3", 480);
		CityBuildingDims.dimx.Add("walls_l4", 367);
		CityBuildingDims.dimy.Add("walls_l4", 480);
		CityBuildingDims.dimx.Add("walls_l5", 367);
		CityBuildingDims.dimy.Add("walls_l5", 480);
		CityBuildingDims.dimx.Add("walls_l6", 367);
		CityBuildingDims.dimy.Add("walls_l6", 480);
		CityBuildingDims.dimx.Add("walls_l7", 367);
		CityBuildingDims.dimy.Add("walls_l7", 480);
		CityBuildingDims.dimx.Add("walls_l8", 367);
		CityBuildingDims.dimy.Add("walls_l8", 480);
		// War rally ends with levels 7 and 8 both 363 wide, at heights 326 and 328.
		CityBuildingDims.dimx.Add("war_rally_l1", 336);
		CityBuildingDims.dimy.Add("war_rally_l1", 231);
		CityBuildingDims.dimx.Add("war_rally_l2", 334);
		CityBuildingDims.dimy.Add("war_rally_l2", 245);
		CityBuildingDims.dimx.Add("war_rally_l3", 332);
		CityBuildingDims.dimy.Add("war_rally_l3", 253);
		CityBuildingDims.dimx.Add("war_rally_l4", 336);
		CityBuildingDims.dimy.Add("war_rally_l4", 286);
		CityBuildingDims.dimx.Add("war_rally_l5", 332);
		CityBuildingDims.dimy.Add("war_rally_l5", 285);
		CityBuildingDims.dimx.Add("war_rally_l6", 351);
		CityBuildingDims.dimy.Add("war_rally_l6", 324);
		CityBuildingDims.dimx.Add("war_rally_l7", 363);
		CityBuildingDims.dimy.Add("war_rally_l7", 326);
		CityBuildingDims.dimx.Add("war_rally_l8", 363);
		CityBuildingDims.dimy.Add("war_rally_l8", 328);
		// The watchtower height rises at every level from 260 to 372, while its width dips to 319
		// at level 2.
		CityBuildingDims.dimx.Add("watchtower_l1", 320);
		CityBuildingDims.dimy.Add("watchtower_l1", 260);
		CityBuildingDims.dimx.Add("watchtower_l2", 319);
		CityBuildingDims.dimy.Add("watchtower_l2", 271);
		CityBuildingDims.dimx.Add("watchtower_l3", 324);
		CityBuildingDims.dimy.Add("watchtower_l3", 291);
		CityBuildingDims.dimx.Add("watchtower_l4", 336);
		CityBuildingDims.dimy.Add("watchtower_l4", 311);
		CityBuildingDims.dimx.Add("watchtower_l5", 347);
		CityBuildingDims.dimy.Add("watchtower_l5", 331);
		CityBuildingDims.dimx.Add("watchtower_l6", 354);
		CityBuildingDims.dimy.Add("watchtower_l6", 359);
		CityBuildingDims.dimx.Add("watchtower_l7", 366);
		CityBuildingDims.dimy.Add("watchtower_l7", 367);
		CityBuildingDims.dimx.Add("watchtower_l8", 385);
		CityBuildingDims.dimy.Add("watchtower_l8", 372);
		// Workshop is the fifth type with the barracks sizes, so Get("workshop_l1") gives 361 by
		// 220.
		CityBuildingDims.dimx.Add("workshop_l1", 361);
		CityBuildingDims.dimy.Add("workshop_l1", 220);
		CityBuildingDims.dimx.Add("workshop_l2", 361);
		CityBuildingDims.dimy.Add("workshop_l2", 225);
		CityBuildingDims.dimx.Add("workshop_l3", 361);
		CityBuildingDims.dimy.Add("workshop_l3", 263);
		CityBuildingDims.dimx.Add("workshop_l4", 361);
		CityBuildingDims.dimy.Add("workshop_l4", 263);
		CityBuildingDims.dimx.Add("workshop_l5", 361);
		CityBuildingDims.dimy.Add("workshop_l5", 263);
		CityBuildingDims.dimx.Add("workshop_l6", 361);
		CityBuildingDims.dimy.Add("workshop_l6", 276);
		CityBuildingDims.dimx.Add("workshop_l7", 361);
		CityBuildingDims.dimy.Add("workshop_l7", 276);
		CityBuildingDims.dimx.Add("workshop_l8", 361);
		CityBuildingDims.dimy.Add("workshop_l8", 276);
	}

	/// <summary>
	/// Both out values are always assigned, so a caller can use them straight away and test for 0
	/// to spot an unknown key. A null filename makes Hashtable.Contains throw
	/// ArgumentNullException.
	/// </summary>
	public static void Get(string filename, out int width, out int height)
	{
		// Lazy fill, so the tables are empty until the first Get.
		if (!CityBuildingDims._inited)
		{
			CityBuildingDims.init();
		}
		// Keys are case-sensitive exact strings, so "Farm_l1" or "farm_1" misses and the method
		// returns 0 by 0.
		if (CityBuildingDims.dimx.Contains(filename))
		{
			// Start at 0, so these stay 0 if UpdateData leaves them unchanged.
			int dimX = 0;
			int dimY = 0;
			// The boxed int is turned back into text and parsed into an int through UpdateData, so
			// dimX and dimY end up as the stored numbers.
			DatabaseTools.UpdateData(CityBuildingDims.dimx[filename].ToString(), ref dimX);
			// Same conversion for the height, for example "farm_l3" gives dimX 373 and dimY 277.
			DatabaseTools.UpdateData(CityBuildingDims.dimy[filename].ToString(), ref dimY);
			width = dimX;
			height = dimY;
		}
		else
		{
			// An unknown key reports zero size rather than throwing.
			width = 0;
			height = 0;
		}
	}
}
