/*
 * Runs a complete tile-based platform game as one MonoBehaviour. Start loads the palette, screen
 * and spritesheet into a VideoChip, then turns marked map tiles into actors; each Update polls
 * keys and calls _update for logic, then _draw for rendering. World positions are map pixels (8
 * per tile, rooms of 128 by 112), and draw calls double them onto a 256-pixel-wide screen whose
 * strip below row 224 holds the inventory box and scrolling messages. The actor and particle lists
 * are shared by the update, draw and interaction code, and the title screen calls goupdate from
 * _draw. Death, checkpoints and respawn are requested through flags that the next goupdate pass
 * applies to every actor at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class DuskChildHD : MonoBehaviour {
// BASE HD VERSION

	// VIDEO
	public Texture2D spritesheetSource;
	public Texture2D spritesheetSource_old;
	public Texture2D fontSheet;
	public Texture2D fontSheet_old;
	public Texture2D paletteImg;
	/// <summary>
	/// Video chip used for all drawing, sprite sheet edits and palette swaps; it is fetched in
	/// Start, so nothing can draw before Start has run.
	/// </summary>
	VideoChip v;
	/// <summary>
	/// Tile map read and written by collision, actor setup and doors; tiles numbered 64 and up
	/// count as solid in collides and in the water particle code.
	/// </summary>
	Map m;
	// WINDOW SETUP
	public int screenWidth = 128;
	public int screenHeight = 128;
	public int spriteWidth = 8;
	public int spriteHeight = 8;
	/// <summary>
	/// When set, _init puts the player at (360, 150) with both temples open, the east fire lit and
	/// the power already granted.
	/// </summary>
	public bool quickstart = false;
	int round(float v){
		return Mathf.RoundToInt(v);
	}
	/// <summary>
	/// Room-local position of the killing eyedol, filled only while _draw draws the death line.
	/// </summary>
	int sx, sy;
	void Start(){
		// Every per-frame constant is multiplied by tdelta = deltaTime*30, so at this rate one
		// frame counts as 1.0; at 60 fps each step is halved.
		Application.targetFrameRate = 30;
		v = GetComponent<VideoChip>();
		v.LoadPalette(paletteImg, 32);
		v.InitScreen(screenWidth, screenHeight);
		v.LoadSpritesheet(spritesheetSource, spriteWidth, spriteHeight);
		m = GetComponent<Map>();
		// _init reads the map and edits the sprite sheet, so it must come after both components
		// are fetched.
		_init();
	}
	// UPDATE LOOP
	bool oldstyle;
	void Update(){
		// Old/New style toggle
		if(Input.GetKeyDown(KeyCode.Tab)){
			oldstyle = !oldstyle;
			Font font = GetComponent<Font>();
			if(!oldstyle){
				v.LoadSpritesheet(spritesheetSource, spriteWidth, spriteHeight);
				font.fontTex = fontSheet;
			} else {
				v.LoadSpritesheet(spritesheetSource_old, spriteWidth, spriteHeight);
				font.fontTex = fontSheet_old;
			}
			// Glyphs are rebuilt from whichever font texture was just assigned, and the same three
			// cells that _init clears are cleared again on the newly loaded sheet.
			v.InitFont(true);
			// Wipe the text tablet stuff too
			wipesprite(24, 8);
			wipesprite(32, 8);
			wipesprite(8, 48);
		}
		// Escape closes the game
		if(Input.GetKeyDown(KeyCode.Escape)){
			Application.Quit();
		}
		// Logic runs before drawing, so _draw shows the positions and flags produced by this
		// frame's _update.
		_update();
		_draw();
	}

// AUDIO
	public AudioClip[] audiofx;
	public AudioSource audio;
	/// <summary>
	/// The index is a slot in audiofx; the slots used are 0 to 11, 13 and 14.
	/// </summary>
	void sfx(int sound){	// play sfx
		audio.PlayOneShot (audiofx[sound]);
	}

// INPUT
	bool btn(int b){
		if(b==0){	if(Input.GetKey(KeyCode.LeftArrow))	return true; }
		if(b==1){	if(Input.GetKey(KeyCode.RightArrow))	return true; }
		if(b==2){	if(Input.GetKey(KeyCode.UpArrow))	return true; }
		if(b==3){	if(Input.GetKey(KeyCode.DownArrow))	return true; }
		if(b==4){	if(Input.GetKey(KeyCode.Z))	return true; if(Input.GetKey(KeyCode.C))	return true; if(Input.GetKey(KeyCode.N))	return true; }
		if(b==5){	if(Input.GetKey(KeyCode.X))	return true; if(Input.GetKey(KeyCode.V))	return true; if(Input.GetKey(KeyCode.M))	return true; }
		return false;
	}
	/// <summary>
	/// Same mapping as btn, but true only on the frame a key goes down, so jumps, interactions and
	/// the power toggle fire once per press.
	/// </summary>
	bool btnp(int b){	// buttonpressed (doesnt continually fire)
		if(b==0){	if(Input.GetKeyDown(KeyCode.LeftArrow))	return true; }
		if(b==1){	if(Input.GetKeyDown(KeyCode.RightArrow))	return true; }
		if(b==2){	if(Input.GetKeyDown(KeyCode.UpArrow))	return true; }
		if(b==3){	if(Input.GetKeyDown(KeyCode.DownArrow))	return true; }
		if(b==4){	if(Input.GetKeyDown(KeyCode.Z))	return true; if(Input.GetKeyDown(KeyCode.C))	return true;	if(Input.GetKeyDown(KeyCode.N))	return true; }
		if(b==5){	if(Input.GetKeyDown(KeyCode.X))	return true; if(Input.GetKeyDown(KeyCode.V))	return true;	if(Input.GetKeyDown(KeyCode.M))	return true; }
		return false;
	}
	/// <summary>
	/// Player velocity in map pixels per 30 fps frame; _update clamps fx to ±2 (±1 while crouched)
	/// and fy to -5..2.
	/// </summary>
	float fx = 0, fy = 0;
	/// <summary>
	/// 1 while standing on ground, 0 while airborne; it picks the rise and fall frames and gates
	/// jumping and interactions.
	/// </summary>
	int pg = 0;
	bool pf = false;	// player flip x
	bool cring = false;	// small or large player sprite?
	bool dead = false;
	bool super = false;	// player extra power or not
	/// <summary>
	/// Redrawn in _draw between 0.5 and 0.95 each frame; higher values give fewer fire and sand
	/// particles, and values under 0.8 let celestial particles shed sparkles.
	/// </summary>
	float cpu = 0;	// player pulse animation

// VISUAL AND DATA VARS (CHECKPOINT)
	float px = 24, py = 64;
	bool wopen = false; bool wlit = false;
	bool eopen = false; bool elit = false;
	/// <summary>
	/// Corner of the last checkpoint tile in map pixels; respawn places the player at (cx+4, cy+8),
	/// and checkpointnow compares against it so the sound plays only at a new sphere.
	/// </summary>
	int cx = 900, cy;
	/// <summary>
	/// Temple flags and the carried item index as they were at the last checkpoint, restored by
	/// respawnnow.
	/// </summary>
	bool checkwopen = false; bool checkwlit = false;
	bool checkeopen = false; bool checkelit = false;
	int checkinv = 0;
	
	bool gameover = false;
	bool cansuper = false;
	bool gametitle = true;
	/// <summary>
	/// While set, _update stops right after goupdate, so player input and physics pause.
	/// </summary>
	bool cutscene = false;
	/// <summary>
	/// Current room: column px/128 and row py/112, recomputed in _draw each frame.
	/// </summary>
	int woff;
	int yoff;
	/// <summary>
	/// Map point that stays bright during the first half of a death fade; set to the player
	/// position, or to the midpoint toward the eyedol that killed them.
	/// </summary>
	float kx = 0, ky = 0;
	/// <summary>
	/// True while this frame's action press is still unused; each interaction clears it, so one
	/// press does only one thing.
	/// </summary>
	bool ancl = true;
	/// <summary>
	/// Actor index of the eyedol that caused death, or -1; _draw draws one line from it to the
	/// player and then resets it.
	/// </summary>
	int killer = -1;
	float anitime = 0;
	int inv = -1;	// inventory: what actor # can i see. -1 for "none", 0 is first actor index
	int aniframe = 1;
	/// <summary>
	/// Seconds since start; it drives the title blink, the tablet glow rings and the star twinkle.
	/// </summary>
	float time = 0;
	/// <summary>
	/// Spaces out full-screen fade passes: each time it drops below zero, one pass runs and one is
	/// added back.
	/// </summary>
	float fadecheck = 0;
	// sprite list
	int[] idle = {16};
	int[] walk = {17,18};
	int[] duck = {19};
	int[] crawl = {19,20};
	int[] rise = {21};
	int[] fall = {22};
	int[] eyeflash = {11,11,10,10,10,10,26,26,27,27,26,26,10,10,10,10};
	// text
	int spheremsg = 1;
	/// <summary>
	/// Ten-slot message queue with slot 0 the oldest; empty strings mark free slots.
	/// </summary>
	string[] texts = {"","","","","","","","","",""};
	/// <summary>
	/// Remaining display time per slot; only slot 0 counts down.
	/// </summary>
	float[] texttimes = new float[10];
	/// <summary>
	/// Vertical pixel offset of the message lines; it counts down to 0 so new lines slide up, and
	/// while it is above 0 the head timer is paused.
	/// </summary>
	float textscroll = 7;
	// death anim
	float faderate = 0.3f;
	/// <summary>
	/// Counts down from 16 by faderate per frame during a transition; any value of 0 or more sends
	/// _update and _draw down the transition path, and -1 means no transition.
	/// </summary>
	float fadeout = -1;
	/// <summary>
	/// Requests read by the next goupdate pass, which saves or restores every actor's checkpoint
	/// copy and then clears them.
	/// </summary>
	bool checkpointing = false;
	bool respawning = false;
	/// <summary>
	/// Scrolled along the bottom strip of the title screen by scrolltext.
	/// </summary>
	string credits = "This game possible thanks to Pico-8, Unity, and all my wonderful patrons: Ada Fenwick ~ Bram Oakley ~ Cora Lindqvist ~ Dario Maple ~ Edda Thorn ~ Felix Marsh ~ Gwen Harlow ~ Hugo Penrose ~ Iris Calloway ~ Jonas Brook ~ \nKira Dunmore ~ Leo Ashford ~ Mira Quill ~ Nils Fairweather ~ Opal Vance ~ Pim Rowan ~ Quinn Alder ~ Rosa Whitby ~ Silas Moor ~ Tova Grey";
	/// <summary>
	/// Left edge of the credits in screen pixels; it starts and resets at 280, just past the right
	/// edge of the 256-pixel screen.
	/// </summary>
	float creditsx = 280;
	float tdelta;
	
	/// <summary>
	/// Grows by 2*tdelta and resets once above 1; glaring eyedols advance their flash frame only
	/// when it is 0, which happens every frame at 30 fps and every second frame at 60 fps.
	/// </summary>
	float eydolanitime = 0;

// ACTORS
	class Actor {
		public int x;	public int y;
		public float a;	public float b;	public float c;
		public int woff;	public int yoff;
		public int t;
		/// <summary>
		/// wlit and elit mark fires that show only after the west or east statue fire is lit; east
		/// marks the keyhole that opens the east temple; unlightable statues ignore the power.
		/// </summary>
		public bool wlit;	public bool elit;	public bool east;	public bool unlightable;
		public int ch_x;	public int ch_y;
		public float ch_a;	public float ch_b;	public float ch_c;
		public int ch_woff;	public int ch_yoff;
	}
	/// <summary>
	/// Particle with t 1 for fire or glow, 2 for water or sand, 3 for celestial. fx and fy are its
	/// velocity, except that celestial parts use fx as orbit radius and fy as orbit angle in turns;
	/// life counts down to removal.
	/// </summary>
	class Part {
		public float x;	public float y;	public float a;	public float fx;	public float fy;
		public float life;	public float b;	public float c;	public float d;
		public int t;
	}
	List<Actor> actors = new List<Actor>();
	List<Part> parts = new List<Part>();
	/// <summary>
	/// Palette lookup tables applied through fadepix; one pass moves each colour one step along the
	/// table, and repeated passes carry it further.
	/// </summary>
	int[] whitefade = {1,2,3,5,13,13,15,7, 9,10,7,10, 6,6, 15,7,7};
	int[] blackfade = {0,0,1,5,5,2,15,6, 4,4,9,3,13,5,13,14};

	/// <summary>
	/// Moves 1.6 screen pixels per call, regardless of frame time, and wraps back to 280 once the
	/// whole string, counted at 8 pixels per character, has passed the left edge.
	/// </summary>
	void scrolltext(){
		creditsx -= 1.6f;
		if(creditsx<credits.Length*-8)	creditsx = 280;
		v.print(credits, Mathf.FloorToInt(creditsx), 460);
	}
	/// <summary>
	/// Arguments are half of the sheet pixel position: wipesprite(24, 8) sets pixels 48..55 across
	/// and 16..23 down to colour 0 at the default 8 by 8 size.
	/// </summary>
	void wipesprite(int x, int y){
		for(int ix = 0; ix < spriteWidth; ix ++){
			for(int iy = 0; iy < spriteHeight; iy ++){
				v.sset(ix+x*2, iy+y*2, 0);
			}
		}
	}
	/// <summary>
	/// Scans tiles 0..160 by 0..55 and turns each recognised code into an actor, which may
	/// overwrite the tile; the scan order also fixes the actor indices that inv, killer and
	/// checkinv refer to.
	/// </summary>
	void _init(){
		if(quickstart){
			px = 360; py = 150;
			wopen = true; eopen = true; cansuper = true;
			elit = true;
		}
		wipesprite(24, 8);
		wipesprite(32, 8);
		wipesprite(8, 48);
		// setup actors
		for(int x = 0; x <= 160; x++){
			for(int y = 0; y <= 55; y++){
				int msg = m.mget(x, y);
				// Each code maps to an actor kind plus the tile left on the map (-1 keeps it);
				// addactor folds the negative kinds into variants.
				if(msg == 50)	addactor( 1,x,y,19);// left fire horiz
				if(msg == 52)	addactor(-1,x,y,19);// right fire horiz
				if(msg == 103)	addactor( 100,x,y,0);	// left lit fire
				if(msg == 104)	addactor(-100,x,y,0);	// right lit fire	
				if(msg == 10)	addactor( 2,x,y,-1);	// eyedol
				if(msg == 1)	addactor( 3,x,y,0);	// orb
				if(msg == 2)	addactor( 4,x,y,0);	// bucket
				if(msg == 3)	addactor( 9,x,y,0);	// keystone
				if(msg == 51)	addactor( 5,x,y,20);	// stone door left
				if(msg == 121)	addactor(-5,x,y,20);	// stone door left
				if(msg == 122)	addactor(-50,x,y,20);	// stone door left
				if(msg == 102)	addactor( 6,x,y,0);	// autodoor
				if(msg == 125)	addactor(-6,x,y,0);	// autodoor
				if(msg == 126)	addactor(-66,x,y,0);	// autodoor
				if(msg == 57)	{
					addactor( 7,x,y,0);	// shelf
					m.mset(x, y-1, 0);
				}
				if(msg == 96)	addactor( 10,x,y,48);	// hatch
				if(msg == 26)	addactor(-10,x,y,48);	// hatch
				// statues
				if(msg == 92)	{	m.mset(x, y, 0); addactor(  8,x,y,97);	}	// statue
				if(msg == 91)	{	m.mset(x, y, 0); addactor( -8,x,y,97);	}	// statue treasure on right
				if(msg == 95)	{	m.mset(x, y, 0); addactor( 18,x,y,97);	}	// statue unlightable
				if(msg == 94)	{	m.mset(x, y, 0); addactor(-18,x,y,97);	}	// statue unlightable treasure on right
				// super save mechanic
				if(msg == 113)	addactor( 11,x,y,56);	// the tablet
				if(msg == 112)	addactor( 12,x,y,0);	// light coming from above
			}
		}
	}
	/// <summary>
	/// Converts tile coordinates to map pixels and derives the room by integer division: tile (35,
	/// 20) gives pixel (280, 160), so woff = 280/128 = 2 and yoff = 160/112 = 1.
	/// </summary>
	void addactor(int t, int x, int y, int replacetile = -1){
		Actor a = new Actor();
		a.t=t;
		a.x = x*8; a.y = y*8;
		a.a=0; a.b=0; a.c=0;
		// split the map according to pixel level
		a.woff = (int)Mathf.Floor(x*8 / 128);
		a.yoff = (int)Mathf.Floor(y*8 / 112);
		// Door variants: b 0 opens from a lowered shelf or a filled lock in its room, b 1 once the
		// west temple is open, b 2 once the east is.
		if(t==-6)	{	a.b = 1;	a.t = 6;	}
		if(t==-66)	{	a.b = 2;	a.t = 6;	}	
		// b 1 and 2 tie the stone door's falling sand to the west and east open flags.
		if(t==-5 || t==-50)	{
			a.t = 5;
			if(t==-5)	a.b = 1;
			if(t==-50)	a.b = 2;
		}	// doors
		// Fires shown only after the west (wlit) or east (elit) statue is lit; otherwise they
		// behave as ordinary fires.
		if(t==100 || t==-100){	a.t = 1;	if(t==100)	a.wlit = true;	if(t==-100)	a.elit = true;	}	// lit fire
		// b 1 is later passed to addpart, which switches this fire's particles to the lowered,
		// downward-moving statue slash form.
		if(t==-1)	{	a.b = 1;	a.t = 1;	}	// fire right
		if(t==2)	{	a.x+=4; a.y+=4; a.b = 0;	}	// eyedol
		if(t==-10){	a.t = 10; 	a.east = true;	}	// locks
		// For carryable items b is the sprite index shown in the world and in the inventory box:
		// orb 1, bucket 2 (later 2..5 by water level), keystone 9.
		if(t==3){	a.b = 1;	}	// orb
		if(t==4){	a.b = 2;	}	// bucket
		if(t==9){	a.b = 9;	}	// modified treasure to just keystone
		if(t==7){	a.a = 8;	}	// shelf
		if(t==11){	a.c = 0;	a.b = 1;	}	// statue/tablet
		// statues
		if(t==8 || t==-8 || t==18 || t==-18){	a.c = Mathf.FloorToInt(a.x);
			if(t==-18 || t==18)	a.unlightable = true;
			if(t==8 || t==18){	// left corner
				a.x -= 24;	a.t = 8;	}	
			else {	// inverse (right corner)
				a.t = 8;	a.a =1;	}	
			a.y += 24;
		}
		// in case of checkpoint
		a.ch_x = a.x;	a.ch_y = a.y;	a.ch_a = a.a;	a.ch_b = a.b;	a.ch_c = a.c;
		a.ch_woff = a.woff;	a.ch_yoff = a.yoff;
		actors.Add(a);
		if(replacetile != -1)	m.mset(x, y, replacetile);
	}
	/// <summary>
	/// Creates one particle with a default life of 10. For fire, a is the colour, or when negative
	/// it marks a glow whose radius is c.
	/// </summary>
	void addpart(int t, float x, float y, float a, float b = 0, float c = 0, float d = 0){
		Part p = new Part();
		p.t = t;
		p.x = x; p.y = y;
		p.a = a; p.b = b; p.c = c; p.d = d;
		p.life = 10;
		if(t==1){	// fire
			p.fx = Random.value-0.5f;
			p.fy = (Random.value-1.5f)*0.5f;
			if(b==1){	// statue slash
				p.y -= 8;
				p.fy = Random.value*1.5f*2.5f;
			}
			// Integer Random.Range, so a fire particle starts with a life of 0..14.
			p.life = Random.Range(0, 15);
		}
		if(t==2){	// water
			p.fx = (Random.value-0.5f)*0.5f;
			p.fy = 0;
			p.life = 50;
			// Water keeps its colour in c as well as a.
			p.c = a;
		}
		if(t==3){	// celestial
			// Celestial parts take a as orbit radius, b as starting angle and c as glow radius; d
			// stays as the release delay read by the tablet code.
			p.fx = a;
			p.fy = b;
			p.a = c;
			p.b = 0;
		}
		parts.Add(p);
	}
	// GAME UTILITIES
	int flr8(int v){	return Mathf.FloorToInt(v/8); }
	int flr8(float v){	return Mathf.FloorToInt(Mathf.FloorToInt(v)/8); }
	int msget(float x, float y)	{	return msget(Mathf.FloorToInt(x), Mathf.FloorToInt(y));	}
	int msget(int x, int y){	return m.mget(flr8(x), flr8(y));	}
	/// <summary>
	/// Tile under the player's feet, or b pixels above them; 999 is the default meaning no offset,
	/// so pmsget(8) samples the cell one tile above the feet.
	/// </summary>
	int pmsget(int b = 999){	// here or -1 down
		if(b != 999)	return msget(Mathf.FloorToInt(px), Mathf.FloorToInt(py-b));
		else return msget(Mathf.FloorToInt(px), Mathf.FloorToInt(py));
	}
	/// <summary>
	/// Whether the point 8 pixels above the feet is free; used so a crouch ends only where there is
	/// headroom.
	/// </summary>
	bool canstand(){
		if(collides(Mathf.FloorToInt(px), Mathf.FloorToInt(py-8)))	return false;// collides above player
		return true;
	}
	bool collides(float x, float y)	{	return collides(Mathf.FloorToInt(x), Mathf.FloorToInt(y));	}
	/// <summary>
	/// Solid test for a body whose feet are at (x, y): x below 1 is blocked, then the tile at y and
	/// the tile 8 pixels above (7 when crouched) are checked against the solid threshold 64.
	/// </summary>
	bool collides(int x, int y){	// map collide stuff
		if(x<1)	return true;
		if(m.mget(flr8(x), flr8(y)) >= 64)	return true;
		int yoff = 8;
		if(cring)	yoff = 7;
		if(m.mget(flr8(x), flr8(y-yoff)) >= 64)	return true;
		return false;
	}
	/// <summary>
	/// Colours 16..31 are the second bank of the 32-colour palette; they are folded onto 0..15
	/// before the lookup, so 20 reads lookup[4].
	/// </summary>
	int fadepix(int col, int[] lookup){
		if(col > 15)	col-=16;
		return lookup[col];
	}
// COLLISION DETECTION
	bool actoraabb(Actor a, Actor b){
		if(
	        a.x + 7 > b.x &&
	        a.x < b.x + 7 &&
	        a.y + 7 > b.y &&
	        a.y < b.y + 7
	    ) return true;
	    return false;
	}
	/// <summary>
	/// Point-in-rectangle test with inclusive edges: (x, y) must lie in [bx, bx+w] by [by, by+h].
	/// </summary>
	bool pbox(float x, float y, float bx, float by, float w, float h){
		if(bx>x || bx+w<x)	return false;
		if(by>y || by+h<y)	return false;
		return true;
	}
	/// <summary>
	/// A box rejection comes before comparing the squared distance with rad squared; points exactly
	/// on the circle count as inside.
	/// </summary>
	bool pcirc(float x, float y, float rad, float ax, float ay){
		if(!pbox(x, y, ax-rad, ay-rad, rad*2, rad*2))	return false;
		float xc = ax-x;
		float yc = ay-y;
		xc*=xc;
		yc*=yc;
		if(xc+yc>rad*rad)	return false;
		return true;
	}
	/// <summary>
	/// Euclidean distance on values scaled by 0.01 and scaled back: a gap of (30, 40) becomes 0.3
	/// and 0.4, squares sum to 0.25, the root is 0.5, and 50 is returned.
	/// </summary>
	float getdist(float ax, float ay, float bx, float by){
		float x = ax-bx;
		float y = ay-by;
		x*=0.01f; y*=0.01f;
		x = x*x+y*y;
		if(x == 0)	return 0;
		x = Mathf.Sqrt(x)*100;
		if(x<0f)	return 32767;
		return x;
	}
// utils
	float wrap(float v, float max){
		for(;v>max;v-=max){}
		return v;
	}
	int wrap(int v, int max){
		for(;v>max;v-=max){}
		return v;
	}
	/// <summary>
	/// Fills the first empty slot with 15 time units, or with delay when given; 999 is the no-delay
	/// default. When all ten slots are full the message is lost.
	/// </summary>
	void addtext(string text, int delay = 999){
		for(int i = 0; i < texts.Length; i++){
			if(texts[i]==string.Empty){
				texts[i] = text;
				texttimes[i] = 15;
				if(delay!=999)	texttimes[i] = delay;
				return;
			}
		}
	}
	/// <summary>
	/// Drops the oldest message by moving every slot one place toward the front and freeing the
	/// last.
	/// </summary>
	void removetext(){
		// shift all contents down and insert string.Empty into last pos
		int length = texts.Length;
		for(int i = 0; i < length-1; i++){
			texts[i] = texts[i+1];
			texttimes[i] = texttimes[i+1];
		}
		texts[length-1] = string.Empty;
		texttimes[length-1] = 0;
	}
	/// <summary>
	/// Draws the three oldest messages in the bottom strip: slot 2 at y 240, slot 1 at 226, slot 0
	/// at 212. All are shifted down by textscroll and clipped to rows 224..255.
	/// </summary>
	void displayevents(){
		if(gametitle)	return;
		v.rectfill(32, 224, 255, 255, 0);
		v.clip(32, 224, 255, 255);
		if(textscroll > 0)	textscroll-=1f*tdelta;
		else {
			if(texttimes[0]>=0)	texttimes[0]-=1.4f*tdelta;
			// The head message leaves only when its time is spent and a fourth is waiting, so the
			// last three lines stay on screen; each shift restarts the 14-pixel slide.
			if(texttimes[0]<0 && texts[3] != string.Empty){
				textscroll = 14;
				removetext();
			}
		}
		int y = 240;
		int[] textCol = {13,6,7};
		for(int i = 2; i >= 0; i--){
			v.print(texts[i], 32, y+round(textscroll), textCol[i]);
			y -= 14;
		}
		v.clip();
	}
	/// <summary>
	/// Places the carried actor at the player's feet in the current room and clears its carried
	/// flag; callers check that inv is not -1 first. Clearing ancl consumes the action press.
	/// </summary>
	void dropitem(){
		Actor i = actors[inv];
		i.x = Mathf.FloorToInt(px-4);
		i.y = Mathf.FloorToInt(py-7);
		i.a = 0;
		i.woff = woff;
		i.yoff = yoff;
		if(i.t==3) addtext("You put down the orb"); // orb
		if(i.t==9) addtext("You put down the keystone"); // ksone
		if(i.t==4){	// bucket
			addtext("You put down the bucket");
			if(i.c>0)	addtext("sealing a hole in it's base");
			else {
				for(int k = 0; k < actors.Count; k++){	// an empty bucket cannot hold the shelf down
					if(actors[k].t==7 && actoraabb(i, actors[k])){
						addtext("It is too light when empty");
						// Lifting the bucket 8 pixels removes the overlap, so the shelf logic in
						// goupdate no longer counts it as weight.
						i.y -= 8;
					}
				}
			}
		}
		inv = -1;
		ancl = false;
	}
	/// <summary>
	/// The text depends only on the player's room, chosen by yoff and then woff; rooms with no case
	/// print only the heading.
	/// </summary>
	void readsign(){
		addtext("It Reads:");
		if(yoff==0){
			if(woff==0){
				addtext("\"WARNING:");
				addtext("To step forward is to accept");
				addtext("that you may not return.\"");
			}
			if(woff==5)	addtext("\"Keep your head down\"");
		}
		if(yoff==2){
			if(woff==1){
				addtext("\"Western Temple");
				addtext("Replace keystone to open\"");
			}
			if(woff==3)	addtext("\"Try jumping\"");
			if(woff==4){
				// The longer delay keeps each line of this five-line sign on screen longer than
				// the default 15.
				addtext("\"We must leave,", 55);
				addtext("but our exit stays.", 55);
				addtext("...Lost child, follow us!", 55);
				addtext("Your home must travel on,", 55);
				addtext("but you may yet reach it\"", 55);
			}
			if(woff==6){
				addtext("\"Eastern Temple");
				addtext("Replace keystone to open\"");
			}
		}
		if(yoff==3){
			if(woff==6)	addtext("\"Orbs pacify eyedols\"");
			if(woff==7){
				addtext("\"VVVVVVery tricky, this one\"");
				addtext("...?");
			}
		}
	}
	void bucketpal(int p){
	}

	/// <summary>
	/// Draws the statue from four sprite blocks at screen coordinates; f mirrors it for the
	/// right-corner variant and swaps the head and hand offsets. Lit statues remap three colours on
	/// about 30% of frames, which makes them flicker, while unlit ones use a fixed remap; the
	/// palette is reset afterwards.
	/// </summary>
	void drawstatue(int x, int y, bool f, bool l){
		if(l){
			// lit
			if(Random.value > 0.7){
				v.pal(6, 15);
				v.pal(15, 10);
				v.pal(10,  7);
			}
		} else {
			v.pal(6, 22);
			v.pal(15, 6);
			v.pal(10, 6);
		}
		int cx = 32;
		int cy = 48;
		if(f){	cx = 0;	cy = 0;	}
		v.spr(89, x, y-48, 4, 3, f, false);
		v.spr(93, x+16, y-96, 2, 3, f, false);
		v.spr(103, x+cx, y-128, 2, 2, f, false);
		v.spr(95, x+cy, y-96, 1, 1, f, false);
		v.pal();
	}
	/// <summary>
	/// Fades the screen pixels inside a circle by applying the lookup strength times. Only the
	/// top-left quadrant is walked, and each hit is mirrored right, down and diagonally using
	/// offsets that shrink by 2 per step; the column at cx and row at cy have offset 0, so they are
	/// written only once.
	/// </summary>
	void fadecirc(float cxin, float cyin, float radin, int[] lookup, int strength){
		int cx = Mathf.FloorToInt(cxin);
		int cy = Mathf.FloorToInt(cyin);
		int rad = Mathf.FloorToInt(radin);
		int minx = cx-rad;
		int miny = cy-rad;
		int starty = miny;
		int roffx = rad*2;	// right half of x
		int roffy = rad*2;	// bottom half of y
		bool extendx = false;	// fixes a cut off in the circle because the resolution isn't high enough.
		// Clipping to the play area keeps the message strip below row 224 untouched.
		v.clip(0, 0, 255, 224);
		for(int x = cx-rad; x <= cx; x++){
			for(int y = cy-rad; y <= cy; y++){
				if(extendx || pcirc(x, y, radin, cx, cy)){
					// Walking down a column toward the centre, once one point is inside the circle
					// the rest of that column is too, so later points skip the test.
					extendx = true;
					// mirroring stuff
					int col = v.pget(minx, miny);
					for(int n = 0; n < strength; n ++)
						col = fadepix(col, lookup);
					v.pset(x, y, col);
					if(roffx > 0){
						col = v.pget(minx+roffx, miny);
						for(int n = 0; n < strength; n ++)
							col = fadepix(col, lookup);
						v.pset(x+roffx, y, col);
					}
					if(roffy > 0){
						col = v.pget(minx, miny+roffy);
						for(int n = 0; n < strength; n ++)
							col = fadepix(col, lookup);
						v.pset(x, y+roffy, col);
					}
					if(roffx > 0 && roffy > 0){
						col = v.pget(minx+roffx, miny+roffy);
						for(int n = 0; n < strength; n ++)
							col = fadepix(col, lookup);
						v.pset(x+roffx, y+roffy, col);
					}
				}
				miny ++;
				roffy -= 2;
			}
			roffy = rad*2;
			extendx = false;
			miny = starty;
			minx ++;
			roffx -= 2;
		}
		v.clip();
	}
// ACTOR BEHAVIORS
	void godraw(){
		for(int i = 0; i < actors.Count; i++){
			Actor a = actors[i];
			int t = a.t; int x = a.x; int y = a.y; float va = a.a;
			if(a.woff==woff && a.yoff == yoff){
					if(t == 8 && a.woff==woff && a.yoff==yoff){	// statue
						bool f = false;
						bool l = false;
						if(va==1)	f = true;
						if(a.b==1)	l = true;
						drawstatue(x*2, y*2, f, l);
					}
					// Inside this block px and dx are the actor's x and y; the player's position
					// is reached through this.px and this.py.
					if(t==12){	// statue fire
						float dx = y;
						float px = x;
						int rx = 0;
						v.clip(wrap(Mathf.FloorToInt(px*2)-1, 256)+1, wrap(Mathf.FloorToInt(dx*2), 224), 61, 63);
						v.rectfill(Mathf.FloorToInt(px*2)-2, Mathf.FloorToInt(dx*2), Mathf.FloorToInt(px*2)+62, Mathf.FloorToInt(dx*2)+63, 7);
						int n;
						// With both statue fires lit, standing between 12 and 20 pixels right of
						// this actor's x opens the gate by one unit per frame and pulls the player
						// toward y+32.
						if(wlit && elit){
							if(this.px>px+12 && this.px<px+20){
								a.a+=1*tdelta;	// start gate effect
								if(!cutscene) addtext("The door begins to open");
								cutscene = true;
								this.py+=(a.y+32-this.py)*0.2f;
							}
							if(anitime == 0)	rx += Random.Range(0, 2);	// random offset
							for(n = 1; n <= 3; n++){
								addpart(1, px+Random.value*32, dx+32-Mathf.Min(a.a*0.1f, 32), -1, 0, 3-cpu);
							}
							// The gate rises by a*0.1 pixels, so it counts as open at a = 380,
							// about 13 seconds at 30 fps.
							if(a.a*0.1f >= 38){	// open enough
								gameover = true;
								fadeout = 16;
								fadecheck = 0;	// gameover black screen
							}
						}
						dx-=a.a*0.1f;	// 0.1 times default speed
						float rpx = px*2+rx;
						float rdx = dx*2;
						rpx--;	// magic number to fix seam fault
						v.spr(71, rpx, rdx);
						v.spr(71, rpx+16, rdx);
						v.spr(72, rpx+32, rdx);
						v.spr(72, rpx+48, rdx);
						v.spr(71, rpx, rdx+16);
						v.spr(71, rpx+16, rdx+16);
						v.spr(72, rpx+32, rdx+16);
						v.spr(72, rpx+48, rdx+16);
						v.spr(87, rpx, rdx+32);
						v.spr(87, rpx+16, rdx+32);
						v.spr(88, rpx+32, rdx+32);
						v.spr(88, rpx+48, rdx+32);
						v.spr(87, rpx, rdx+48);
						v.spr(87, rpx+16, rdx+48);
						v.spr(88, rpx+32, rdx+48);
						v.spr(88, rpx+48, rdx+48);
						v.clip();
					}
					if(t==2){	// enemy
						int f = 11;
						if(va == 1f)	f = 10;
						// While glaring, b selects the flash frame from eyeflash.
						if(va == 2f)	f = eyeflash[round(a.b)];
						v.spr(f, (x-4)*2, (y-4)*2);
					}
					if(t==6){	// automoving door
						// The two door tiles are drawn raised by va, 0 to 16 pixels.
						v.spr(102, x*2, (y-va)*2);
						v.spr(102, x*2, (y-8-va)*2);
					}
					if(t==7){	// automoving shelf
						v.spr(57, x*2, (y-va)*2);
						if(va == 0)	v.spr(41, x*2, (y-8)*2);	// holes
					}
					if(t==10 && va==1f){	// lock
						v.spr(9, (x+4)*2, y*2);
					}
					// Carried items have a = 1 and are not drawn in the world.
					if(t==4 && va==0f){	// bucket
						v.spr(Mathf.RoundToInt(a.b), x*2, y*2);
						v.pal();
					}
					if(t==3 && va == 0f){	// orb
						v.spr(Mathf.RoundToInt(a.b), x*2, y*2);
					}
					if(t==9 && va==0f){	// keystone
						v.spr(9, x*2, y*2);
					}
					// a is the cutscene step and c a frame timer: every 60 frames a goes up by
					// one, steps 3, 5 and 7 add pairs of orbiting particles, and step 12 ends the
					// cutscene and grants the power.
					if(t == 11){	// the tablet
						if(!cansuper){
							// Starts only from step 0, when the player is within 4 pixels of the
							// tablet horizontally.
							if(va==0 && this.px>x-4 && this.px<x+4){
								a.a = 1;
								cutscene = true;
								addtext("You look up at the tablet");
								this.fx = 0;
							}
							if(a.a>0){
								this.px+=(x+2-this.px)*0.2f;
								this.py+=(y+64-this.py)*0.2f;
								a.c+=1*tdelta;
								if(a.c>60){
									a.a++;
									// Orbit radius is a*4+10, giving 22, 30 and 38 pixels at steps
									// 3, 5 and 7.
									int pol = round(a.a)*4;
									pol+=10;
									if(a.a==3){
										addtext("and are unable to look away");
										addpart(3, x, y, pol, 0, 2, 5);
										addpart(3, x, y, pol, 1.5f, 2, 4);
									}
									if(a.a==5){
										addtext("however, you are not afraid");
										addpart(3, x, y, pol, 0, 2, 4);
										addpart(3, x, y, pol, 1.5f, 2, 3);
									}
									if(a.a==7){
										addtext("The writing almost seems...");
										addpart(3, x, y, pol, 0, 2, 2);
										addpart(3, x, y, pol, 1.5f, 2, 2);
									}
									if(a.a==9){
										addtext("...familiar");
									}
									if(a.a==12){
										addtext("You feel different");
										addtext("Awakened");
										cutscene = false;
										cansuper = true;
									}
									a.c = 0;
								}
							}
						}
						// after cutscene ends there is still an animation
						for(int p = 0; p < parts.Count; p++){
							Part pc = parts[p];
							if(pc != null){
								if(pc.t == 3){
									if(cutscene){
										if(a.a + pc.d > 12){// delayed celestial particle effect until after fluff
											pc.fx = this.px;
											pc.fy = this.py-7;
											// The easing factor grows by 0.002 per frame up to
											// 0.2, so the pull toward the player starts gently and
											// tightens.
											pc.b = Mathf.Min(pc.b+0.002f, 0.2f);
											pc.x+=(pc.fx-pc.x)*pc.b;
											pc.y+=(pc.fy-pc.y)*pc.b;
										} else {
											pc.fy+=0.002f*a.a*tdelta;
											pc.x = x + sin(pc.fy)*pc.fx;
											pc.y = y + cos(pc.fy)*pc.fx;
										}
									}
									 else {
										 parts.RemoveAt(p--);
									 }
								}
							}
						}
						// After step 10 the glow shrinks by 0.01 per frame, about 100 frames from
						// full to gone.
						if(a.a>10){
							a.b = Mathf.Max(0, a.b-0.01f);	// subsides
						}
						if(a.b > 0){	// glowing effect
							fadecirc(x*2, y*2, (8+(sin(time*0.8f))*7)*a.b*2 , whitefade, 1);
							fadecirc(x*2, y*2, (7+(cos(time*0.8f))*6)*a.b*2 , blackfade, 1);
							fadecirc(x*2, y*2, (6+(sin((time+2)*0.8f))*5)*a.b*2 , whitefade, 1);
						}
					}
			}
		}
	}
	/// <summary>
	/// Angles are in turns, so 1.0 is a full circle; sin negates its input, so sin(0.25) is -1.
	/// </summary>
	float sin(float v){	return Mathf.Sin(-v*6.283f);	}
	float cos(float v){	return Mathf.Cos(v*6.283f);	}
	void _draw(){
		v.camera();
		int x;
		int y;
		// The screen is not cleared during a transition, so each pass fades what is already there
		// and darkness builds up over the roughly 53 frames that fadeout takes to fall from 16 to
		// 0 at 0.3 per frame.
		if(fadeout >= 0){
			// gray out
			if(gametitle)
				v.rectfill(0, 127, 127, 112, 0);
			kx = wrap(kx, 128);
			ky = wrap(ky, 111);
			if(killer != -1){
				sx = actors[killer].x;
				sy = actors[killer].y;
				x = Mathf.FloorToInt(this.px);
				y = Mathf.FloorToInt(this.py)-9;
				if(cring)	y = Mathf.FloorToInt(this.py)-4;
				// wrap turns map pixels into room-local ones, because the camera was reset at the
				// top of _draw.
				sx = wrap(sx, 128);
				sy = wrap(sy, 111);
				x = wrap(x, 128);
				y = wrap(y, 111);
				v.spr(26, sx*2-8, sy*2-14);
				v.line(sx*2, sy*2-6, x*2, y*2-6, 11);
				killer = -1;
			}
			// total blackout, just for transitions
			fadeout-=faderate*tdelta;
			int maxy = 223;
			int[] lookup = blackfade;
			if(gameover){
				lookup = whitefade;
				maxy = 255;
			}
			// fadecheck loses 0.3 per frame, so one full-screen pass runs about every 3 to 4
			// frames.
			fadecheck-=faderate*tdelta;
			if(fadecheck<0){
				fadecheck++;
				// The title screen ends only when the first fade finishes.
				if(fadeout<=0)	gametitle = false;
				for(x = 0; x < 256; x ++){
					for(y = 0; y <= maxy; y ++){
						int col = v.pget(x, y);
						if(fadeout<8 || gametitle || gameover)	col = fadepix(col, lookup);	// either way
						else {
							// During a death fade, while fadeout is 8 or more, a circle of radius
							// 30 around (kx, ky-20) in map-pixel terms keeps its colours, which
							// leaves a spotlight on the death spot.
							if(!pcirc(x/2, y/2, 30, kx, ky-20))	col = fadepix(col, lookup);
						}
						if(col >= 0)	v.pset(x, y, col);	// palette col is -1 if it should not change
					}
				}
			}
			if(!gameover)	displayevents();
			return;
		}
		// Once the white fade has finished, the ending text is drawn over the faded screen every
		// frame with no clear.
		if(gameover){
			v.print("\"Fear not child", 70, 108, 0);
			v.print("Your home awaits\"", 64, 124, 0);
			v.print("The End", 98, 200, 6);
			return;
		}
		v.cls();
		v.rectfill(0, 0, 255, 224-1, 1);
		// clouds, expensive af
		woff = Mathf.FloorToInt(px/128);
		yoff = Mathf.FloorToInt(py/112);
		// The generator is seeded from the room so its stars stay in place from frame to frame,
		// and its state is restored afterwards so other random effects keep their own sequence.
		// The seed is 73+(woff-3)*(yoff+58), so every room in column 3 gets 73.
		Random.State saveState = Random.state;
		Random.InitState(73+(woff-3)*(yoff+58));
		int i;
		for(i=0; i<=20; i++){
			if(sin(time*Random.value) > 0)	v.pset(Random.Range(0, 255), Random.Range(0, 227), 7);
			else v.pset(Random.Range(0, 255), Random.Range(0, 227), 15);
		}
		Random.state = saveState;
		if(gametitle){
			v.print("By Sophie Zenroro", 48+60, 66+8, 13);
			v.print("HD v1.0", 199, 211, 2);
			// "press button" blink
			if(sin(time*2)>0)	v.print("Press Button", 128, 144, 7);
			// The title forces room (0, 1), and camera(0, 224) matches that row. goupdate runs
			// here because _update returns before reaching it on the title.
			woff = 0; yoff = 1;
			v.map(0, 14, 0, 0, 16, 14, 99);	// bg
			drawstatue( 16, 144, false, true);
			v.camera(0, 224);
			goupdate();
			doparticles();
			scrolltext();
			return;
		}
		// UI
		int iy = 0;
		// The inventory box draws the carried item's b as its sprite, or sprite 0 with nothing
		// carried.
		if(inv != -1)	iy = round(actors[inv].b);
		v.spr(iy, 8, 232);
		v.pal();
		v.line(6, 229, 25, 229, 6);
		v.line(5, 230, 5, 249, 6);
		v.line(6, 250, 25, 250, 6);
		v.line(26, 230, 26, 249, 6);
		displayevents();
		// Shifts the current room to the screen origin: room (2, 1) puts the camera at (512, 224).
		v.camera(woff*128*2, yoff*112*2);
		v.map(woff*16, yoff*14, woff*128*2, yoff*112*2, 16, 14, 99);	// bg
		godraw();
		v.spr(46, cx*2, cy*2);
		doparticles();
		// PLAYER
		int[] use;
		if(pg == 0){
			use = fall;
			if(fy<0)	use = rise;
		} else {
			if(this.btn(0) || this.btn(1)){
				use = walk;
				if(cring)	use = crawl;
			}
			else {
				use = idle;
				if(cring)	use = duck;
			}
		}
		
		if(cutscene)	use=idle;

		int lastFrame = this.aniframe;
		// anitime grows by 0.4 per frame, so the frame index advances every third frame at 30 fps
		// and wraps to 0 past the end of the list.
		this.anitime+=0.4f*tdelta;
		if(anitime >1){
			this.anitime = 0;
			this.aniframe++;
		}
		if(aniframe > use.Length-1)	aniframe = 0;
		int spr = use[this.aniframe];
		// A footstep sound plays each time a walk or crawl cycle reaches its second frame.
		if(this.aniframe == 1 && lastFrame != aniframe){
			if(use == walk)	this.sfx(2);
			if(use == crawl)	this.sfx(3);
		}
		// Player sprites start at 112 in the sheet; the lower half is 16 further on, and +32
		// selects the powered-up set.
		spr += 112;
		if(super)	spr+=32;
		if(super){
			int c1 = 9;
			int c2 = 10;
			if(Random.value > 0.4){	// stuttering between colors!
				c1 = 9; c2 = 15;
				v.pal(10, 7);
				v.pal(9, 10);
				v.pal(25, 9);
			}
			// fire effect
			int rx = 5;
			if(!oldstyle)	rx = 15;	// more particles on highres
			// Six fire particles rise from the body each frame in the old style and sixteen
			// otherwise; crouching halves their height range.
			for(i = 0; i <= rx; i ++){
				int pl = 7;
				if(Random.value>0.5)	pl = 9; if(Random.value>0.5)	pl = 10;	// fire colors flickering
				if(!oldstyle && Random.value>0.5)	pl+=16;
				if(!cring)	addpart(1, px+Random.value*4-2, py-Random.value*16, pl);
				else addpart(1, px+Random.value*4-2, py-Random.value*8, pl);
			}
		}	
		else	v.pal();
		float pxs = px*2;
		float pys = py*2;
		// Old style snaps the drawn position to even screen pixels to match the coarse look.
		if(oldstyle){
			pxs = snap2(pxs);
			pys = snap2(pys)-1;
		}
		v.spr(spr, pxs-8, pys-31, 1, 1, pf, false);
		v.spr(spr+16, pxs-8, pys-15, 1, 1, pf, false);
		v.pal();
		// Drawn once per frame here and read by the next goupdate and doparticles.
		cpu = Random.Range(0.5f, 0.95f);
	}
	/// <summary>
	/// Rounds to the nearest even screen pixel in old style only: 13.4 becomes round(6.7)*2 = 14.
	/// </summary>
	float snap2(float v){
		if(!oldstyle)	return v;
		return round(v/2)*2;
	}
// (particle effect for fire)
	void doparticles(){
		v.clip(0, 0, 255, 225);
		for(int i = 0; i < parts.Count; i++){
			Part p = parts[i];
			if(p!=null){
				if(p.t==1){	// fire
					// Fire drifts, gains 0.1 upward speed per frame and loses 10% of its sideways
					// speed; life drops by 1+fx per frame, so parts moving right burn out faster.
					p.x+=p.fx*tdelta;
					p.y+=p.fy*tdelta;
					p.fy-=0.1f*tdelta;
					p.fx*=1-0.1f*tdelta;
					p.life-=1*(1+p.fx)*tdelta;
					if(p.a>=0){
						// In the last few life units the colour switches to 5.
						if(p.life < 3)	p.a = 5;
						if(!oldstyle){
							v.pset(p.x*2,			p.y*2,			Mathf.FloorToInt(p.a));
							if(Random.value<0.5f)	v.pset(1+p.x*2,	p.y*2,			Mathf.FloorToInt(p.a));
							if(Random.value<0.5f)	v.pset(p.x*2-1,	p.y*2,			Mathf.FloorToInt(p.a));
							if(Random.value<0.5f)	v.pset(p.x*2,	1+p.y*2,		Mathf.FloorToInt(p.a));
							if(Random.value<0.5f)	v.pset(p.x*2,	p.y*2-1,		Mathf.FloorToInt(p.a));
							if(Random.value<0.5f)	v.pset(1+p.x*2,	p.y*2-1,		Mathf.FloorToInt(p.a));
							if(Random.value<0.5f)	v.pset(p.x*2-1,	p.y*2-1,		Mathf.FloorToInt(p.a));
							if(Random.value<0.5f)	v.pset(p.x*2-1,	1+p.y*2,		Mathf.FloorToInt(p.a));
							if(Random.value<0.5f)	v.pset(1+p.x*2,	1+p.y*2,		Mathf.FloorToInt(p.a));
						} else {
							v.pset(snap2(p.x*2),			snap2(p.y*2),			Mathf.FloorToInt(p.a));
							v.pset(snap2(p.x*2)+1,			snap2(p.y*2),			Mathf.FloorToInt(p.a));
							v.pset(snap2(p.x*2),			snap2(p.y*2)+1,		Mathf.FloorToInt(p.a));
							v.pset(snap2(p.x*2)+1,			snap2(p.y*2)+1,		Mathf.FloorToInt(p.a));
						}
					} else {
						// A glow draws no pixels of its own, only a white-fade circle whose radius
						// c shrinks by 10% per frame.
						p.c*=1-0.1f*tdelta;
						fadecirc(p.x*2, p.y*2, p.c*2 , whitefade, 1);	// glow
					}
				}
				if(p.t==2){	// water
					float px = p.x;
					float py = p.y;
					p.x+=p.fx;
					p.y+=p.fy;
					// On entering a solid tile the drop steps back, reverses and damps its
					// vertical speed, and gets a random sideways speed scaled by that new speed.
					if(msget(p.x, p.y) >= 64){	// collide
						p.fy*=-0.3f;	// losing height
						p.fx = (Random.value-0.5f)*5*p.fy;
						p.x = px; p.y = py;
						// With solid ground within 4 pixels below, the drop is lowered until it
						// enters that tile and then raised one pixel to rest on it; otherwise it
						// bounces back sideways. Either way a hit cuts its life by a random
						// fraction.
						if(msget(p.x, p.y+4) >= 64){ // surpass there
							while(msget(p.x, p.y) < 64) p.y++;	// to shore!!
						} else {
							p.fx*=-0.8f;	// float back
						}
						p.y-=1;	// for an extra push
						p.life*=Random.value;
					}
					p.fy+=0.1f*tdelta;
					p.fx*=1-0.2f*tdelta;
					p.life -= 1*tdelta;
					if(oldstyle)	v.doublepixels = true;
					// The drop is drawn as a line from its old to its new position, giving a
					// streak.
					v.line(snap2(px*2), snap2(py*2), snap2(p.x*2), snap2(p.y*2), Mathf.FloorToInt(p.a));
					v.doublepixels = false;
				}
				if(p.t == 3){	// celestial
					fadecirc(p.x*2, p.y*2, p.c*2 , whitefade, 1);	// glow
					// cpu falls in 0.5..0.95, so sparkles appear on about two frames in three.
					if(cpu < 0.8f){
						addpart(1, p.x, p.y, -1, 0, 2-cpu);	// sparkles
					}
				}
				if(p.life<0)	parts.RemoveAt(i--);
			}
		}
		v.clip();
	}
	// MAINSTUFF
	void goupdate(){
		for(int i = 0; i < actors.Count; i++){
			Actor me = actors[i];
			int t = me.t; int x = me.x; int y = me.y; float a = me.a; float b = me.b; float c = me.c;
			int woff = me.woff; int yoff = me.yoff;
			// A carried orb or keystone follows the player's feet and room.
			if(t==3||t==9){	// player can move orbs
				if(a==1){
					x = Mathf.FloorToInt(this.px);
					y = Mathf.FloorToInt(this.py);
					woff = this.woff;
					yoff = this.yoff;
				}
			}
			// c is the water level from 0 to 100; while carried it leaks 0.4 per frame and sheds
			// droplets.
			if(t == 4){	// bucket
				float prevc = c;
				if(c>0 && a==1){
					c-=0.4f*tdelta;
					int pol = 7;
					if(Random.value>0.4)	pol = 12;	// blue or stone droplets
					if(Random.value>0.49f)	pol+=16;	// adding darker tone into palette allows for 16 others
					addpart(2, this.px+Random.value*2, this.py-7+Random.value*2, pol);	// dripping water spatter
					if(!oldstyle){	// double throughput on highres
						addpart(2, this.px+Random.value*2, this.py-7+Random.value*2, pol);	// dripping water spatter
					}
				}
				// Sprite by level: 60 or more shows 2, from 30 up to 60 shows 3, above 0 shows 4,
				// and empty shows 5; c = 45 gives 3.
				b = 2;
				if(c<60)	b = 3;
				if(c<30)	b = 4;
				if(c <= 0)	b = 5;
				if(a==1){	x = Mathf.FloorToInt(this.px-4); y = Mathf.FloorToInt(this.py-8);	woff = this.woff; yoff = this.yoff;	}
				int water = msget(x+4, y+4);
				// Standing in tile 20 adds 5 per frame, and passing 50 snaps to full: 48 becomes
				// 53, then 100.
				if(water == 20){	// fill with water
					c+=5*tdelta;
					if(c>50)	c = 100;	// full
				}
				// A fire tile, or carrying the bucket while powered, empties it at once.
				if(water == 19 || (super && a == 1)){	// evaporate
					c = 0;
					if(a==1 && prevc>0)	addtext("The water evaporates");
				}
			}
			if(woff==this.woff && yoff==this.yoff){
				if(t==1){	// fire
					bool plyview=true;
					// Fires tied to an unlit statue side are not shown.
					if(me.wlit && !wlit)	plyview = false;
					if(me.elit && !elit)	plyview = false;
					if(plyview){
						int rx = 5;
						// Particle count by cpu: 5 below 0.7, then 3, 2 and 1 above 0.9, doubled
						// in high resolution.
						if(cpu>0.7)	rx = 3;
						if(cpu>0.8)	rx = 2;
						if(cpu>0.9)	rx = 1;
						if(!oldstyle)	rx*=2;
						for(int p = 0; p < rx; p++){
							int pl = 7;
							if(Random.value>0.5)	pl = 9; if(Random.value>0.5)	pl = 10;
							if(!oldstyle && Random.value>0.7f)	pl+=16;
							addpart(1, x+2+Random.value*4, y+8, pl, b);
						}
					}
				}
				if(t==2){	// eyedol
					float prevc = c;
					c=0;
					for(int lp = 0; lp < actors.Count; lp++){
						Actor l = actors[lp];
						// An orb in the eyedol's room or in the player's hands pacifies it.
						if(l.t==3 && ((l.woff==woff && l.yoff==yoff) || lp == inv)){
							if(prevc==0)	addtext("The orb pacifies eyedols");
							c=1;	// orbs help eyedol stay away!
						}
					}
					// Distance is measured from the player's head, 12 pixels up, or 4 when
					// crouched, to the eyedol's centre.
					float ry = py-12;
					if(cring)	ry = py-4;
					float dist = getdist(px, ry, x+4, y+4);
					int prev = Mathf.RoundToInt(a);
					a = 0;
					// Under 60 the eyedol looks, under 40 it glares; pacified eyedols are treated
					// as 500 away. The sounds play only when the state rises.
					if(dist<60)	a = 1;
					if(dist<40)	a = 2;
					if(c==1){ a=0; dist = 500; }
					if(prev<1 && dist<60)	sfx(8);	// eyedol look
					if(prev<2 && dist<40){	// eyedol glare
						sfx(7);
						addtext("The eyedol glares at you");
					}
					if(dist<40){
						if(this.eydolanitime == 0)	b++;
						if(b>=eyeflash.Length)	b=0;
					}
					// Under 30 the player dies; the spotlight point is set halfway between the
					// player and a point 16 pixels below the eyedol.
					if(dist<30){
						sfx(9);dienow(i);
						float dx = (px-x)*0.5f;
						kx = px-dx;
						float dy = (py-(y+16))*0.5f;
						ky = py-dy;
						addtext("Dont anger eyedols");
					}
				}
				if(t==5){	// stone door
					int rx = 4;
					if(cpu>0.7) rx = 3;
					if(cpu>0.8) rx = 2;
					if(cpu>0.9) rx = 1;
					// A stone door tied to a temple sheds sand only once that temple is open.
					if(b==1 && !wopen)	rx=0;
					if(b==2 && !eopen)	rx=0;
					if(!oldstyle)	rx*=2;
					for(int p = 0; p < rx; p++){
						int pl = 7;
						if(Random.value>0.5)	pl = 13; if(Random.value>0.5)	pl = 12;	// very sandy thing
						if(!oldstyle && Random.value>0.7)	pl+=16;
						addpart(2, x+2+Random.value*4, y, pl);
					}
				}
				if(t==7){	// automatic shelf
					bool l = false;
					for(int k = 0; k < actors.Count; k++){
						Actor o = actors[k];
						// The shelf is lowered (a 0) while an orb, keystone or non-empty bucket
						// lies on it uncarried; otherwise it is raised (a 8).
						if(o.t==3 || o.t==9 || (o.t==4 && o.c>0)){	// orbs, treasure and full buckets
							if(o.a == 0 && actoraabb(me, o)){
								l = true;
							}
						}
					}
					if(l){	// weighed down
						a = 0;
					}
					else {
						a = 8;
					}
				}
				if(t==6){	// automatic door
					bool l = false;
					if(b==0){
						for(int k = 0; k < actors.Count; k++){
							Actor o = actors[k];
							if(o.t==7 && o.a == 0 && o.woff==woff && o.yoff==yoff) l = true;	// has shelf been dropped
							if(o.t==10 && o.a == 1 && o.woff==woff && o.yoff==yoff) l = true;	// has key been placed
						}
					}
					if(b==1 && wopen)	l = true;
					if(b==2 && eopen)	l = true;
					// a moves 1 per frame between 0 and 16; the open sound plays on leaving 0 and
					// the close sound on leaving 16.
					if(l){
						if(a==0)	sfx(10);
						a+=1*tdelta;
						if(a>16)	a=16;
					} else {
						if(a==16)	sfx(11);
						a-=1*tdelta;
						if(a<0)	a=0;
					}
					// Only a fully open door, at exactly 16 as the clamp produces, frees its two
					// tiles; any other value keeps them at 97, which is solid.
					if(a==16){	m.mset(flr8(x), flr8(y), 0);	m.mset(flr8(x), flr8(y)-1, 0);	}
					else {	m.mset(flr8(x), flr8(y), 97);	m.mset(flr8(x), flr8(y)-1, 97);	}
				}
				if(t==8){	// statue
					float rx;
					bool l = false;
					if(super){	// ignite statue fire
						rx = x;
						if(a==0)	rx+=24;
						// Lighting needs the power, the player's feet inside the 8 by 8 hand box
						// 32 pixels above the statue's y (24 pixels further right for a west
						// statue), and an unlit, lightable statue.
						if(pbox(px, py, rx, y-32, 8, 8) && b == 0 && !me.unlightable){	// lumos
							l = true;
							addtext("You light the statue fire");
						}
					}
					// Once a side's flag is set, every statue on that side lights itself.
					if(a==0 && wlit)	l = true;	// external lighting
					if(a==1 && elit)	l = true;
					rx = 0;
					if(a==0)	rx+=3;
					// The hand cell, 3 tiles right for a west statue, is cleared each frame and
					// set back to fire tile 19 while lit, so a lit hand burns like any fire.
					if(!me.unlightable)	m.mset(flr8(x)+Mathf.FloorToInt(rx), flr8(y)-4, 0);
					if(l && !me.unlightable){
						if(a==0)	wlit = true;
						else	elit = true;
						b = 1;
					}
					if(b==1){
						for(int p = 0; p <= 5; p++){	// particles
							int pl = 7;
							if(Random.value>0.5)	pl = 9; if(Random.value>0.5)	pl = 10;
							float rly = x+2;
							if(a==0)	rly+=24;
							addpart(1, rly+Random.value*4, y-24, pl);	// fire erupts from chest
						}
						m.mset(flr8(x)+Mathf.FloorToInt(rx), flr8(y)-4, 19);
					}
				}
				if(t==10){	// key hole
					if(a == 0){
						for(int k = 0; k < actors.Count; k++){
							Actor o = actors[k];
							// A keystone lying from 4 pixels left to 12 pixels right of the lock
							// and up to 16 pixels below its top slots in.
							if(o.t==9 && o.a==0 && o.x>=x-4 && o.x<x+12 && o.y>=y && o.y<y+16){	// player key carry leniency
								addtext("The keystone slots in");
								// Moves the keystone far outside the playfield, out of reach of
								// pickup and of this test.
								o.x = 9999;
								a = 1;	// lock the key away
								if(me.east)	eopen = true;
								else wopen = true;
							}
						}
					}
				}
			}
			if(respawning){
				x = me.ch_x;	y = me.ch_y;	a = me.ch_a;
				b = me.ch_b;	c = me.ch_c;
				woff = me.ch_woff;	yoff = me.ch_yoff;
			}
			me.t = t;	me.x = x;	me.y = y;	me.a = a;
			me.b = b;	me.c = c;	me.woff = woff;	me.yoff = yoff;
			if(checkpointing){
				me.ch_x = x;	me.ch_y = y;	me.ch_a = a;
				me.ch_b = b;	me.ch_c = c;
				me.ch_woff = woff;	me.ch_yoff = yoff;
			}
		}
		respawning = false;
		checkpointing = false;
	}
	void rndmsg(){	// this function solely so a death text matches a save text
		spheremsg = Random.Range(0,4);
	}
	/// <summary>
	/// Saves the temple flags and carried item, and sets checkpointing so the next goupdate saves
	/// every actor. The sound and message only play at a sphere other than the last one used.
	/// </summary>
	void checkpointnow(int x, int y){
		// play a sound if its the player first stood here
		if(cx != x || cy != y){
			sfx(6);
			string[] msgs = { "The sphere glows warmly", "It glows upon your touch", "You feel protected", "The sphere will remember you" };
			rndmsg();
			addtext(msgs[spheremsg]);
		}
		checkpointing = true;
		checkwopen = wopen; checkwlit = wlit;
		checkeopen = eopen; checkelit = elit;
		checkinv = inv;
		cx = x; cy = y;
		// Negative colour makes this a glow of radius about 2 to 2.5.
		addpart(1, x+Random.value*7, y+Random.value*7, -1, 0, 4-1-cpu);	// glow
	}
	/// <summary>
	/// -1 means no eyedol. The 16-unit fade starts at once, and the dead flag makes the first
	/// _update after the fade call respawnnow.
	/// </summary>
	void dienow( int k = -1){// -1 for none left
		killer = k;
		fadeout = 16;
		fadecheck = 0;
		sfx(0);
		fx = 0; fy = 0;
		kx = this.px; ky = this.py;
		dead = true;
	}
	/// <summary>
	/// Sets respawning so the goupdate in the same _update restores every actor to its checkpoint
	/// copy.
	/// </summary>
	void respawnnow(){
		this.px = cx+4; this.py = cy+8;
		dead = false;
		respawning = true;
		wopen = checkwopen; wlit = checkwlit;
		eopen = checkeopen; elit = checkelit;
		inv = checkinv;
	}
	/// <summary>
	/// Applies velocity, then resolves collisions by testing each axis against the previous
	/// position before checking the tiles that save or kill.
	/// </summary>
	void moveplayer(){
		float prevx = this.px;
		float prevy = this.py;
		px+=fx*tdelta;
		py+=fy*tdelta;
		if(collides(px,py)){
			// The new y with the old x still collides, so the hit is vertical: both axes revert
			// and falling stops.
			if(collides(prevx, py)){// up or down
				px = prevx;
				py = prevy;
				fy = 0;
			} else if(collides(px, prevy)){// left or right
				// A horizontal hit bounces the player back at 70% of the speed.
				fx*=-0.7f;
				px = prevx;
			}
			// If the point still collides after this, the move is undone and the player stops.
			if(collides(px, py)){
				px = prevx;	py = prevy;
				fx = 0; fy = 0;
			}
		}
		// Feet position snapped down to the tile grid, used as the sphere corner.
		int lpx = flr8(px)*8;
		int lpy = flr8(py)*8;
		if(pmsget(8) == 47)	checkpointnow(lpx, lpy-8);
		if(pmsget(999) == 47)	checkpointnow(lpx, lpy);
		// Spikes at the point 7 pixels above the feet kill only while falling.
		if(pmsget(7) == 30 || pmsget(7) == 31){	// spikes
			if(fy>0){
				string[] msgs = {"Sharp and pointy, very hurty", "Spikes? Ouch.", "Ouch!", "Oh dear"};
				rndmsg();
				addtext(msgs[spheremsg]);
				dienow();
			}
		}
		if(!dead && !super){
			// A crouched player is checked at the feet tile only, so a half-height fire can be
			// crawled past only when it is not at feet level.
			if( (!cring && pmsget(8) == 19) || pmsget(999) == 19){	// full height fire, or half height fire not from crouch
				if(inv!=-1 && actors[inv].t==4 && actors[inv].c>0)	addtext("The water evaporates...");
				string[] msgs = { "Fire: it's hot", "Well... better to burn out?", "Dont touch the flames!", "Oooh, burn!"};
				rndmsg();
				addtext(msgs[spheremsg]);
				dienow();
			}
		}
		if(!dead && super){
			// While powered, water at the same points kills instead of fire.
			if( (!cring && pmsget(8) == 20) || pmsget(999) == 20){	// water
				string[] msgs = { "Made of fire? Avoid water!", "Your flame is not eternal", "Extinguished", "Fire vs water? Water wins."};
				rndmsg();
				addtext(msgs[spheremsg]);
				dienow();
			}
		}
	}
	/// <summary>
	/// Pushes 1.5 pixels into the floor, then rises in 0.2 steps until free, leaving the feet
	/// within 0.2 of the surface.
	/// </summary>
	void groundplayer(){
		py+=1.5f;
		while(collides(px, py))	py-=0.2f;
	}
	void _update(){
		time+=Time.deltaTime;
		tdelta = Time.deltaTime*30;

		eydolanitime += tdelta*2;
		if(eydolanitime>1)	eydolanitime = 0;
		// Transitions and the ending freeze all game logic except the eyedol flash timer.
		if(fadeout >= 0)	return;
		if(gameover)	return;
		if(gametitle) {
			if(btn(4) || btn(5)){
				// Two blank lines fill the upper message slots, so the two story lines appear at
				// the bottom first.
				addtext(" ");
				addtext(" ");
				addtext("You finally arrive...");
				addtext("Why were you drawn here?");

				sfx(1);
				fadeout = 16;
				fadecheck = 0;
			}
			return;
		}
		// Runs once after a death fade, before goupdate, so the restore happens in this same pass.
		if(dead)	respawnnow();
		goupdate();
	
		if(cutscene)	return;
	// PLAYER UPDATE
		// x control
		if(btn(0))	{
			fx-=0.4f*tdelta;
			pf = true;
		}
		if(btn(1))	{
			fx+=0.4f*tdelta;
			pf = false;
		}
		// gravity
		if(!collides(px, py+1)){
			pg = 0;
			fy+=0.2f*tdelta;
			if(canstand())	cring = false;
		} else {
			if(pg!=1)	sfx(5);	// land sound
			groundplayer();
			pg = 1;
			if(canstand())	cring = false;
			if(btn(3))	cring = true;
			if(btnp(2)&&!cring){
				fy = -3.7f;	
				sfx(4);
			}	// jump
		}
		// x physics
		if(fx>0)	fx = Mathf.Max(fx-0.2f*tdelta, 0);
		else		fx = Mathf.Min(fx+0.2f*tdelta, 0);
		fx = Mathf.Clamp(fx, -2, 2);
		fy = Mathf.Clamp(fy, -5, 2);
		if(cring)	fx = Mathf.Clamp(fx, -1, 1);
		moveplayer();
	// INTERACTIONS
		ancl = true;
		bool act = btnp(4);
		// orbs and stuff
		if(act && pg==1 && ancl){
			int i;
			Actor bk;
			for(i = 0; i < actors.Count; i++){
				bk = actors[i];
				// An item is picked up when the player's feet lie in the 8 by 16 area from its
				// top-left corner. Taking a new item drops the one held first.
				if(pbox(this.px, this.py, bk.x, bk.y, 8, 16)){	// inventory player
					if(bk.t==3 && bk.a==0 && ancl){	// orbs
						if(inv!=-1)	dropitem();
						addtext("You pick up the orb");
						inv = i;
						bk.a = 1;
						ancl = false;
					}
					if(bk.t==9 && bk.a==0 && ancl){	// ksone
						if(inv!=-1)	dropitem();
						addtext("You pick up the keystone");
						inv = i;
						bk.a = 1;
						ancl = false;
					}
					if(bk.t==4 && bk.a==0 && ancl){	// bucket
						if(inv!=-1)	dropitem();
						addtext("You pick up the bucket");
						if(bk.c<=0)	addtext("it has a hole in the base");
						else	addtext("water starts to leak from it");
						inv = i;
						bk.a = 1;
						ancl = false;
					}
				}
			}
			// A press that picks nothing up drops whatever is carried.
			if(ancl){	// drop anything being carried
				if(inv!=-1)	dropitem();
			}
		}
		// Examine tests read the tile at the feet and the one 9 pixels above.
		int am = pmsget();
		int he = pmsget(9);
		if(act && pg ==1 && ancl){	// basic examines
			if(am == 62){
				readsign();
				ancl = false;
			}
			if(ancl){
				if(am == 30 || am == 31){
					addtext("These look sharp...");
					ancl = false;
				}
			}
			if(ancl && he == 47){	// the reflection !
				addtext("You see yourself reflected");
				ancl = false;
			}
			if(ancl && am==20){
				addtext("It's wet");
				ancl = false;
			}
			if(ancl && am==23){
				addtext("A large stone door");
				ancl = false;
			}
			if(ancl){
				if(am == 19 || he == 19){
					addtext("The fire burns brightly");
					ancl = false;
				}
			}
			if(ancl && am==15){
				addtext("A pile of bones,");
				addtext("they look... human");
				ancl = false;
			}
		}	// end of big objects
		// Checks the statue hands (kept in c), keyholes and shelves, in actor order, using
		// whatever press is still unused.
		if(act && pg==1 && ancl){
			for(int i = 0; i < actors.Count; i++){
				Actor bk = actors[i];
				if(bk.t==8 && ancl){
					if(pbox(this.px, this.py, bk.c, bk.y-32, 8,8)){// statue right hand
						if(bk.b == 0){
							addtext("A statue, it has some very");
							addtext("old burn marks on it's hands");
						}
						ancl = false;
					}
				}
				if(pbox(this.px, this.py, bk.x, bk.y, 16, 16) && bk.t==10 && ancl){	// lock
					if(bk.a == 0){
						addtext("A hole in the stone, looks");
						addtext("like something is missing");
					}
					else {
						addtext("The keystone is set");
						addtext("firmly in it's place.");
					}
					ancl = false;
				}
				if(pbox(this.px, this.py, bk.x, bk.y, 8, 8) && bk.t==7 && ancl){	// shelf
					// orb, bucket and ksone have weight and can hold this down
					addtext("A shelf attached to a pully");
					addtext("Weighing it down may help?");
					ancl = false;
				}
			}
		}
		// Only a press that nothing else used reaches this message.
		if(act && ancl && pg==1){
			addtext("There is nothing here");
		}
		// Toggling works only after the tablet cutscene has granted the power.
		if(btnp(5)){	// super mode
			if(cansuper){
				super = !super;	// DUSK MODE :D
				if(super)	sfx(14);
				else		sfx(13);
			}
			else
				addtext("?");
		}
	}
}
