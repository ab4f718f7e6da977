-- Local bookmarks database of the program (mainEntities.db).
CREATE TABLE IF NOT EXISTS bookmark (id INTEGER PRIMARY KEY AUTOINCREMENT, firstname TEXT, lastname TEXT, mobile TEXT, phone TEXT);
