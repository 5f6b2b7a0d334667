-- Demo database of the example: products with a category lookup, a view and two procedures.
CREATE DATABASE IF NOT EXISTS obtetec_demo;
CREATE USER IF NOT EXISTS 'demo'@'%' IDENTIFIED BY 'demo';
GRANT ALL ON obtetec_demo.* TO 'demo'@'%';
GRANT SELECT ON mssql_schema.* TO 'demo'@'%';
USE obtetec_demo;
DROP VIEW IF EXISTS ProductOverview;
DROP TABLE IF EXISTS Product;
DROP TABLE IF EXISTS Category;
DROP TABLE IF EXISTS Supplier;
CREATE TABLE Category (CategoryID INT AUTO_INCREMENT PRIMARY KEY, CategoryName VARCHAR(50) NOT NULL);
CREATE TABLE Product (
  ProductID INT AUTO_INCREMENT PRIMARY KEY,
  ProductName VARCHAR(100) NOT NULL,
  Stock INT,
  InSale BIT NOT NULL DEFAULT 1,
  Launched DATETIME,
  Price DECIMAL(10,2),
  CategoryRef INT,
  FOREIGN KEY (CategoryRef) REFERENCES Category (CategoryID));
-- No supplier yet: an empty table.
CREATE TABLE Supplier (SupplierID INT AUTO_INCREMENT PRIMARY KEY, SupplierName VARCHAR(50) NOT NULL);
INSERT INTO Category (CategoryName) VALUES ('Tools'), ('Garden'), ('Kitchen'), ('Unused');
INSERT INTO Product (ProductName, Stock, InSale, Launched, Price, CategoryRef) VALUES
  ('Hammer', 12, 1, '2011-03-01', 9.90, 1), ('Saw', 4, 1, '2011-04-12', 19.50, 1), ('Drill', 7, 0, '2012-01-20', 89.00, 1),
  ('Pliers', 30, 1, '2010-11-05', 7.25, 1), ('Wrench', 18, 1, '2010-09-09', 11.00, 1), ('Chisel', 9, 1, '2013-02-14', 6.40, 1),
  ('File', 22, 0, '2012-06-30', 4.80, 1), ('Level', 5, 1, '2011-08-08', 14.90, 1), ('Rake', 14, 1, '2012-03-03', 16.00, 2),
  ('Shovel', 8, 1, '2012-03-04', 21.00, 2), ('Hose', 3, 1, '2011-05-15', 25.00, 2), ('Shears', 11, 0, '2010-07-07', 13.30, 2),
  ('Wheelbarrow', 2, 1, '2013-04-01', 79.00, 2), ('Sprinkler', 6, 1, '2012-05-05', 12.60, 2), ('Gloves', 40, 1, '2011-01-11', 3.99, 2),
  ('Pot', 16, 1, '2012-09-19', 24.90, 3), ('Pan', 13, 1, '2012-09-20', 19.90, 3), ('Kettle', 9, 0, '2011-10-10', 29.00, 3),
  ('Knife', 25, 1, '2010-12-12', 15.50, 3), ('Grater', 10, 1, '2013-01-01', 5.60, 3), ('Whisk', 17, 1, '2011-02-02', 2.90, 3),
  ('Ladle', 12, 1, '2012-12-24', 4.40, 3), ('Sieve', 8, 0, '2011-06-06', 6.70, 3), ('Colander', 6, 1, '2012-07-07', 8.80, 3),
  ('Tongs', 19, 1, '2013-03-03', 5.10, 3);
CREATE VIEW ProductOverview AS
  SELECT p.ProductID, p.ProductName, c.CategoryName, p.Price FROM Product p LEFT JOIN Category c ON c.CategoryID = p.CategoryRef;
DROP PROCEDURE IF EXISTS ListCategories;
DROP PROCEDURE IF EXISTS ProductsInCategory;
DELIMITER //
CREATE PROCEDURE ListCategories() BEGIN SELECT CategoryID, CategoryName FROM Category; END //
-- A category of -1 lists every product.
CREATE PROCEDURE ProductsInCategory(IN categoryId INT)
BEGIN SELECT ProductID, ProductName, Price FROM Product WHERE CategoryRef = categoryId OR categoryId = -1; END //
DELIMITER ;
