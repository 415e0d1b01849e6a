const { test } = require('node:test');
const assert = require('node:assert');
const path = require('node:path');
const { chromium } = require('playwright-core');

test('hitting the target scores and moves it, a miss scores nothing', async () => {
 const browser = await chromium.launch({ executablePath: '/usr/bin/chromium', args: ['--no-sandbox'] });
 try {
  const page = await browser.newPage();
  await page.goto('file://' + path.resolve('src/game.html'));
  const target = page.locator('#target');
  const start = await target.boundingBox();
  await target.click();
  await target.click();
  assert.strictEqual(await page.textContent('#score'), '2');
  const box = await target.boundingBox();
  assert.notDeepStrictEqual(box, start);
  const field = await page.locator('#field').boundingBox();
  // Clicks the field on the side away from the target.
  await page.mouse.click(box.x - field.x > 450 ? field.x + 5 : field.x + field.width - 5, field.y + 5);
  assert.strictEqual(await page.textContent('#score'), '2');
 } finally {
  await browser.close();
 }
});
