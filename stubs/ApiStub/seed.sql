-- Seed of the backend stand-in's database: run once when its tables don't exist yet.

CREATE TABLE Users(Id INTEGER PRIMARY KEY AUTOINCREMENT, UserName TEXT NOT NULL UNIQUE, PasswordHash TEXT NOT NULL);
-- admin / admin (SHA-256 hex of the password)
INSERT INTO Users(UserName, PasswordHash) VALUES ('admin', '8c6976e5b5410415bde908bd4dee15dfb167a9c873fc4bb8a81f6f2ab448a918');

-- Three levels: groups (ParentId 0), subgroups, items (the categories).
CREATE TABLE ParamType(Id INTEGER PRIMARY KEY, ParentId INTEGER NOT NULL, Name TEXT NOT NULL);
INSERT INTO ParamType(Id, ParentId, Name) VALUES
(1, 0, 'Fruit'), (2, 0, 'Vegetable'),
(3, 1, 'Citrus'), (4, 1, 'Berries'), (5, 2, 'Roots'), (6, 2, 'Leafy'), (7, 2, 'Pods'),
(11, 3, 'Orange'), (12, 3, 'Lemon'), (13, 3, 'Lime'),
(14, 4, 'Strawberry'), (15, 4, 'Blueberry'),
(16, 5, 'Carrot'), (17, 5, 'Beet'), (18, 5, 'Radish'),
(19, 6, 'Spinach'), (20, 6, 'Lettuce'),
(21, 7, 'Pea'), (22, 7, 'Bean');

CREATE TABLE Item(Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL, Price DECIMAL, Quantity INTEGER,
  OrderDate DATETIME, StartTime TIME, IsActive BOOLEAN, CategoryId INTEGER, Notes TEXT, PrimaryInfo TEXT NOT NULL DEFAULT '{}');
INSERT INTO Item(Name, Price, Quantity, OrderDate, StartTime, IsActive, CategoryId, Notes, PrimaryInfo) VALUES
('Navel orange box', 12.50, 10, '2024-01-05 09:30:00', '08:00:00', 1, 11, '<b>fresh</b>', '{"Color":"orange","Size":3,"TagIds":[1]}'),
('Lemon crate', 8.75, 24, '2024-01-12 14:00:00', '09:15:00', 1, 12, '<i>sour</i>', '{"Color":"yellow","Size":2,"TagIds":[2,3]}'),
('Key lime bag', 4.20, 40, '2024-02-01 08:45:00', '07:30:00', 0, 13, NULL, '{"Color":"green","Size":1,"TagIds":[3]}'),
('Strawberry punnet', 3.99, 60, '2024-02-14 10:00:00', '06:00:00', 1, 14, '<b>sweet</b>', '{"Color":"red","Size":1,"TagIds":[1,2]}'),
('Blueberry tray', 5.49, 35, '2024-02-20 16:20:00', '06:30:00', 1, 15, '<u>frozen</u>', '{"Color":"blue","Size":2,"TagIds":[2]}'),
('Carrot sack', 6.00, 18, '2024-03-03 11:10:00', '10:00:00', 1, 16, '<b>organic</b>', '{"Color":"orange","Size":4,"TagIds":[1,3]}'),
('Red beet bunch', 2.80, 30, '2024-03-09 13:00:00', '11:45:00', 0, 17, NULL, '{"Color":"red","Size":3,"TagIds":[3]}'),
('Radish bunch', 1.95, 45, '2024-03-15 07:50:00', '05:30:00', 1, 18, '<i>spicy</i>', '{"Color":"Red","Size":3,"TagIds":[2]}'),
('Baby spinach', 3.25, 22, '2024-03-28 09:00:00', '08:00:00', 1, 19, '<b>washed</b>', '{"Color":"green","Size":3,"TagIds":[1]}'),
('Iceberg lettuce', 1.50, 50, '2024-04-02 12:30:00', '12:00:00', 1, 20, NULL, '{"Color":"green","Size":4,"TagIds":[2,3]}'),
('Garden peas', 2.40, 33, '2024-04-11 15:15:00', '14:00:00', 0, 21, '<u>shelled</u>', '{"Color":"green","Size":1,"TagIds":[3]}'),
('Green beans', 2.95, 27, '2024-04-19 10:40:00', '09:45:00', 1, 22, '<b>crisp</b>', '{"Color":"green","Size":2,"TagIds":[1,2]}'),
('Blood orange box', 14.00, 8, '2024-05-01 08:00:00', '08:00:00', 1, 11, '<i>rare</i>', '{"Color":"red","Size":3,"TagIds":[2]}'),
('Meyer lemon bag', 5.60, 16, '2024-05-07 17:05:00', '16:30:00', 1, 12, NULL, '{"Color":"yellow","Size":2,"TagIds":[1]}'),
('Persian lime box', 9.10, 12, '2024-05-21 09:25:00', '09:00:00', 0, 13, '<b>seedless</b>', '{"Color":"green","Size":3,"TagIds":[3,1]}'),
('Wild strawberries', 7.80, 9, '2024-06-02 06:40:00', '06:00:00', 1, 14, '<i>small</i>', '{"Color":"red","Size":1,"TagIds":[2]}'),
('Blueberry jam', 4.75, 20, '2024-06-10 14:50:00', '13:15:00', 1, 15, '<u>jar</u>', '{"Color":"blue","Size":3,"TagIds":[1]}'),
('Purple carrots', 3.60, 14, '2024-06-18 11:00:00', '10:30:00', 0, 16, NULL, '{"Color":"purple","Size":2,"TagIds":[3]}'),
('Golden beets', 3.10, 19, '2024-07-01 08:15:00', '07:45:00', 1, 17, '<b>roasted</b>', '{"Color":"yellow","Size":3,"TagIds":[1,2]}'),
('Daikon radish', 2.25, 25, '2024-07-09 13:35:00', '13:00:00', 1, 18, '<i>long</i>', '{"Color":"white","Size":5,"TagIds":[2]}'),
('Spinach bundle', 2.70, 28, '2024-07-22 10:05:00', '09:30:00', 1, 19, NULL, '{"Color":"green","Size":2,"TagIds":[3]}'),
('Romaine hearts', 2.99, 31, '2024-08-04 12:00:00', '11:30:00', 0, 20, '<b>trimmed</b>', '{"Color":"green","Size":3,"TagIds":[2,3]}'),
('Snow peas', 4.40, 15, '2024-08-13 15:45:00', '15:00:00', 1, 21, '<u>flat</u>', '{"Color":"green","Size":2,"TagIds":[1]}'),
('Runner beans', 3.35, 21, '2024-08-27 09:50:00', '09:00:00', 1, 22, NULL, '{"Color":"grey","Size":4,"TagIds":[3,2]}'),
('Mixed berry box', 11.25, 7, '2024-09-05 07:20:00', '07:00:00', 1, 14, '<b>mixed</b>', '{"Color":"purple","Size":4,"TagIds":[1]}');
