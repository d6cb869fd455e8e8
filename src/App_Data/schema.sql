-- The SSNEntities database (SQLite): the tables of Models/SSN.ssdl. The start command and the tests create the database from this file.
CREATE TABLE "Files" ("Id" INTEGER PRIMARY KEY AUTOINCREMENT, "CId" integer NOT NULL, "FilePath" nvarchar);
CREATE TABLE "PostComments" ("CommentId" INTEGER PRIMARY KEY AUTOINCREMENT, "PostId" int NOT NULL, "Message" nvarchar, "CommentedBy" integer NOT NULL, "CommentedDate" datetime NOT NULL);
CREATE TABLE "Resources" ("CId" INTEGER PRIMARY KEY AUTOINCREMENT, "Name" nvarchar, "UserId" integer NOT NULL);
CREATE TABLE "Students" ("Id" INTEGER PRIMARY KEY AUTOINCREMENT, "Login" nvarchar, "Pass" nvarchar, "Email" nvarchar, "City" nvarchar, "BoardId" integer, "ClassId" integer, "Mobile" integer, "DOB" datetime NOT NULL, "Image" nvarchar, "Name" nvarchar, "Friend_count" int);
CREATE TABLE "Friends" ("Id" INTEGER PRIMARY KEY AUTOINCREMENT, "friend_one" integer NOT NULL, "friend_two" integer NOT NULL, "status" int NOT NULL);
CREATE TABLE "Group_Update" ("Id" INTEGER PRIMARY KEY AUTOINCREMENT, "User_Id" integer, "Group_Id" integer, "Created" nvarchar);
CREATE TABLE "Group_Users" ("Id" INTEGER PRIMARY KEY AUTOINCREMENT, "Group_Id" integer NOT NULL, "User_Id" integer NOT NULL, "Status" int NOT NULL);
CREATE TABLE "Groups" ("Id" INTEGER PRIMARY KEY AUTOINCREMENT, "Name" nvarchar, "Desc" nvarchar, "User_Id" integer NOT NULL, "Status" nvarchar, "Privacy" nvarchar, "Url" nvarchar);
CREATE TABLE "Posts" ("PostId" INTEGER PRIMARY KEY AUTOINCREMENT, "Message" nvarchar, "PostedBy" integer NOT NULL, "PostedDate" datetime NOT NULL, "Group_Id" integer);
CREATE TABLE "A_type" ("Id" INTEGER PRIMARY KEY AUTOINCREMENT, "type" nvarchar, "name" nvarchar);
CREATE TABLE "N_type" ("Id" INTEGER PRIMARY KEY AUTOINCREMENT, "name" nvarchar, "description" nvarchar);
CREATE TABLE "Notifications" ("Id" INTEGER PRIMARY KEY AUTOINCREMENT, "n_type" integer NOT NULL, "sender_id" integer NOT NULL, "a_type" integer, "created_date" datetime NOT NULL, "url" nvarchar);
